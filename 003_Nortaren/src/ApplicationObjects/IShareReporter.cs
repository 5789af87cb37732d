/*
 * Requests a share of subject, text and link; the endpoint defaults to All, while image and
 * completion action are optional.
 */
using System;
using System.Linq;

namespace Nortaren.ApplicationObjects
{
    public interface IShareReporter
    {
        void ShowShare(string subject, string text, string link, ShareEndpoint shareEndpoint = ShareEndpoint.All, byte[] image = null, Action completeAction = null);
    }
}
