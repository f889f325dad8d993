/*
 * Signs the user in from the Email and Password fields. SignIn calls the cloud login and turns
 * every failure into a LoginFailureException with one of two reasons. Login puts the answer's
 * session, user, authorization and first company into Settings and the request handler, then saves
 * it, closes the modal page and syncs. The busy state is set before the call and restored in
 * finally, and SendLoginError both stores and broadcasts each message.
 */
using System;
using System.Threading.Tasks;
using GalroVex.Cloud;
using GalroVex.Cloud.Request;
using GalroVex.Cloud.Response;
using GalroVex.CloudDbMap;
using GalroVex.CloudServices;
using GalroVex.Core;
using GalroVex.Services;
using Refit;
using Xamarin.Forms;

namespace GalroVex.ViewModels
{
    public partial class LoginViewModel
    {
        /// <summary>
        /// Signs in with Email and Password. On success the session and the user's first employer
        /// are kept, the employers and permissions stored, the sign-in screen closed and the
        /// company synced; otherwise "LoginError" carries the reason.
        /// </summary>
        async void Login()
        {
            // Empty input returns before the busy state is set, so there is nothing to restore.
            if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
            {
                SendLoginError("Please enter your email and password.");
                return;
            }

            isLoggingIn = true;
            // ChangeCanExecute makes the command ask CanExecute again, so it comes after
            // isLoggingIn changes.
            LoginCommand.ChangeCanExecute();
            ShowLoginIndicator = true;
            LoginButtonVisible = false;
            try
            {
                var response = await SignIn();

                Settings.SessionID = response.SessionID;
                Settings.UserID = response.ID;
                Settings.Authorization = response.Authorization;
                // A null or empty employer list gives company 0, and the company syncs below are
                // then skipped.
                Settings.CurrentCompany = response.EmployerDetails != null && response.EmployerDetails.Count > 0 ? response.EmployerDetails[0].Company.ID : 0;
                // The handler takes its values from Settings, so both hold the same session.
                AuthorizationHttpClientHandler.SessionToken = Settings.SessionID;
                AuthorizationHttpClientHandler.CompanyID = Settings.CurrentCompany;
                AuthorizationHttpClientHandler.Authorization = Settings.Authorization;
                await SaveFromCloud.Login(response);

                await Navigation.PopModalAsync();
                MessagingCenter.Send(this, "LoginComplete");

                if (Settings.CurrentCompany != 0)
                {
                    await SyncService.SyncCompanyServices(Settings.CurrentCompany);
                    await SyncService.SyncIncompleteJobs(Settings.CurrentCompany, Settings.UserID, false);
                    await SyncService.SyncUserPermissions(Settings.UserID);
                }
            }
            catch (LoginFailureException e)
            {
                // Only LoginFailureException is caught here; failures in saving, navigating or
                // syncing pass on, though finally still runs.
                SendLoginError(e.Failure == LoginFailureException.LoginFailure.NoInternetConnection
                    ? "Unable to reach the server. Please check your internet connection."
                    : "Invalid email or password.");
            }
            finally
            {
                // Runs on success and failure alike, so the button always comes back.
                isLoggingIn = false;
                LoginCommand.ChangeCanExecute();
                ShowLoginIndicator = false;
                LoginButtonVisible = true;
            }
        }

        /// <summary>
        /// The cloud's sign-in, its failures told apart as LoginFailureException's two reasons.
        /// </summary>
        async Task<LoginResponse> SignIn()
        {
            try
            {
                // Refit's ApiException means the server answered with an error status, read as bad
                // credentials; any other exception counts as no connection.
                return await IoC.Resolve<IGalroVexCloud>().Login(new LoginRequest { Email = Email, Password = Password });
            }
            catch (ApiException)
            {
                throw new LoginFailureException(LoginFailureException.LoginFailure.InvalidEmailOrPassword);
            }
            catch (Exception)
            {
                throw new LoginFailureException(LoginFailureException.LoginFailure.NoInternetConnection);
            }
        }

        /// <summary>
        /// Sets the bound message and sends "LoginError" with it to subscribers.
        /// </summary>
        void SendLoginError(string message)
        {
            LoginErrorMessage = message;
            MessagingCenter.Send(this, "LoginError", message);
        }
    }
}
