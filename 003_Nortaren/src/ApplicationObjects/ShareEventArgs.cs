/*
 * Event data for a share: the subject, text and link, each set once in the constructor and
 * read-only afterwards.
 */
using System;

namespace Nortaren.ApplicationObjects
{
    public class ShareEventArgs : EventArgs
    {
        public ShareEventArgs (string subject, string text, string link)
        {
            Subject = subject;
            Text = text;
            Link = link;
        }

        public string Subject { get; private set; }
        public string Text { get; private set; }
        public string Link { get; private set; }
    }
}
