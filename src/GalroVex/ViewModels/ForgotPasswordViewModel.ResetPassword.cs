/*
 * Asks the cloud service from IoC to send a reset link for Email, swapping the reset button for a
 * busy indicator while the call runs, then restores both and sends the outcome on "PasswordReset".
 */
using System;
using GalroVex.Cloud;
using GalroVex.Cloud.Request;
using GalroVex.Core;
using Xamarin.Forms;

namespace GalroVex.ViewModels
{
    public partial class ForgotPasswordViewModel
    {
        /// <summary>
        /// Asks the cloud to send a reset link to Email; "PasswordReset" tells whether it did.
        /// </summary>
        async void ResetPassword()
        {
            ResetPasswordButtonVisible = false;
            ShowResetPasswordIndicator = true;
            bool success;
            try
            {
                await IoC.Resolve<IGalroVexCloud>().ForgotPassword(new ForgotPasswordRequest { Email = Email });
                success = true;
            }
            catch (Exception)
            {
                // Any exception becomes false; nothing escapes this async void method.
                success = false;
            }
            ShowResetPasswordIndicator = false;
            ResetPasswordButtonVisible = true;
            MessagingCenter.Send(this, "PasswordReset", success);
        }
    }
}
