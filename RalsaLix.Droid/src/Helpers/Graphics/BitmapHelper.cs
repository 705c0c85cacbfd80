/*
 * Loads an image file into an ImageView at reduced resolution. It recycles the view's previous
 * bitmap, works out a target size from the layout parameters or the screen, and reads only the
 * file's dimensions. It then decodes with a whole-number sample size so the bitmap is not much
 * larger than the view.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Java.Interop;
using System;
using Graphics = Android.Graphics;

namespace RalsaLix.Droid.Helpers.Graphics
{

    public class BitmapHelper
    {
        public static void SetImageFromFile(ImageView imageView, string filename)
        {

            // Get rid of old bitmap
            if (imageView.Drawable != null)
            {
                // The current drawable is cast to BitmapDrawable, and its bitmap is recycled to
                // release pixel memory before the new one is decoded.
                var oldBitmap = ((Android.Graphics.Drawables.BitmapDrawable)imageView.Drawable).Bitmap;
                if (oldBitmap != null && !oldBitmap.IsRecycled)
                {
                    oldBitmap.Recycle();
                    oldBitmap = null;
                    Mvx.Trace("SetImageFromFile recycled old bitmap");
                }
            }

            // Get the dimensions of the View
            int targetW = imageView.LayoutParameters.Width;
            int targetH = imageView.LayoutParameters.Height;

            IWindowManager windowManager = imageView.Context.GetSystemService("window").JavaCast<IWindowManager>();
            Display display = windowManager.DefaultDisplay;
            Point size = new Point();
            display.GetSize(size);
            // MATCH_PARENT is approximated here by the screen size.
            if (targetW == ViewGroup.LayoutParams.MatchParent) targetW = size.X;
            if (targetH == ViewGroup.LayoutParams.MatchParent) targetH = size.Y;

            // Get the dimensions of the bitmap
            BitmapFactory.Options bmOptions = new BitmapFactory.Options();
            bmOptions.InJustDecodeBounds = true;
            BitmapFactory.DecodeFile(filename, bmOptions);
            int photoW = bmOptions.OutWidth;
            int photoH = bmOptions.OutHeight;

            // A zero dimension falls back to the photo's own size, giving a ratio of 1 on that
            // axis.
            if (targetW == 0) targetW = photoW;
            if (targetH == 0) targetH = photoH;

            // Determine how much to scale down the image
            int scaleFactor = Math.Min(photoW / targetW, photoH / targetH);
            if (scaleFactor < 1) scaleFactor = 1;
            Mvx.Trace("SetImageFromFile target={1},{2} photo={3},{4} scale={5}", filename, targetW, targetH, photoW, photoH, scaleFactor);
            // Decode the image file into a Bitmap sized to fill the View

            bmOptions.InJustDecodeBounds = false;
            bmOptions.InSampleSize = scaleFactor;
            bmOptions.InPurgeable = true;

            Bitmap bitmap = BitmapFactory.DecodeFile(filename, bmOptions);
            imageView.SetImageBitmap(bitmap);
        }
    }
}
