/*
 * Collects a manager's signature in landscape. OnCreate styles the SignaturePad view: caption,
 * prompt, colours, a 4 dp stroke and a centred background image with margins. The
 * clearSignatureView button does not clear the pad. It saves the drawing, turning it into a JPEG
 * stream for the view model. A blank pad only shows an alert.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.IO;
using Cirrious.CrossCore;
using RalsaLix.Core.ViewModels;
using SignaturePad;

namespace RalsaLix.Droid.Views
{
    [Activity(Label = "Signature", ScreenOrientation = ScreenOrientation.Landscape)]
    public class SignatureView : BaseView<SignatureViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SignatureView);

            var signature = FindViewById<SignaturePadView>(Resource.Id.signatureView);
            var signatureBackground = FindViewById<View>(Resource.Id.signatureViewBackground);
            signatureBackground.SetBackgroundColor(Color.White);

            signature.Caption.Text = "Manager Signature";
            signature.Caption.SetTypeface(Typeface.Serif, TypefaceStyle.Bold);
            signature.Caption.SetTextSize(ComplexUnitType.Sp, 16);

            signature.SignaturePrompt.Text = ">>";
            signature.SignaturePrompt.SetTypeface(Typeface.SansSerif, TypefaceStyle.Normal);
            signature.SignaturePrompt.SetTextSize(ComplexUnitType.Sp, 32);

            signature.BackgroundColor = Color.Rgb(255, 255, 200);
            signature.StrokeColor = Color.Black;
            // DipsToPixels converts 4 dp to pixels for the current density, for example 8 px at 2x
            // density.
            signature.StrokeWidth = signature.DipsToPixels(4);
            var lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            lp.AddRule(LayoutRules.CenterInParent);
            // SetMargins takes pixels, so this margin is 20 px on every side whatever the density.
            lp.SetMargins(20, 20, 20, 20);
            signature.BackgroundImageView.LayoutParameters = lp;

            var captionView = signature.Caption;
            // The left and right padding stay as they are, while the top becomes 1 px and the
            // bottom 25 px.
            captionView.SetPadding(captionView.PaddingLeft, 1, captionView.PaddingRight, 25);

            var clearButton = FindViewById<Button>(Resource.Id.clearSignatureView);
            // This handler saves the signature rather than clearing the pad.
            clearButton.Click += (sender, args) =>
            {
                // On a blank pad the handler shows an alert and returns, so SaveSignature is never
                // called.
                if (signature.IsBlank)
                {
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);
                    alert.SetMessage("No signature to save.");
                    // The empty handler only closes the dialog.
                    alert.SetNeutralButton("Okay", (s, e) =>{});
                    alert.Create().Show();
                    return;
                }

                var signatureBitmap = signature.GetImage(Color.Black, Color.White, true, true);

                var stream = new MemoryStream();
                // JPEG at quality 80 out of 100.
                signatureBitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);

                // the stream is positioned at the end, seek to the beginning
                stream.Seek(0, SeekOrigin.Begin);

                // SaveSignature receives the stream positioned at the start.
                ViewModel.SaveSignature(stream);
            };
        }

    }
}
