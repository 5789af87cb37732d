/*
 * Extends the MvvmCross image helper with events for a changed image resource of type TR and for
 * ImageState changes, plus a call to show the default image.
 */
using System;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;

namespace Nortaren.Mobile.Droid.Controls
{
    public interface IExtendedMvxImageHelper<T, TR> : IMvxImageHelper<T>
        where T : class
    {
        event EventHandler<MvxValueEventArgs<TR>> ImageResourceChanged;
        event EventHandler<MvxValueEventArgs<ImageState>> ImageStateChanged;
        void ShowDefaultImage();
    }
}
