/*
 * Fills the page's StackContent container for an account with no companies: two explanatory labels
 * followed by a Logout button wired to the view model's logout command. The view model is built
 * here from the page's navigation, while the company service arrives through the constructor.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using GalroVex.ViewModels;
using GalroVex.Models.Old;
using GalroVex.Services.Interfaces;
namespace GalroVex
{
    public partial class OrganizationsPage : ContentPage
    {
		public delegate OrganizationsPage Factory();
		public OrganizationsPage(ICompanyService companyService)
		{
			InitializeComponent();
			CompanyService = companyService;
			// The view model must exist before DrawNoOrganizations runs, because the Logout button
			// takes its LogoutCommand from it.
			ViewModel = new OrganizationsViewModel(this.Navigation); 
			DrawNoOrganizations();
        }

        private OrganizationsViewModel ViewModel { get; set; }
		private ICompanyService CompanyService { get; set; }

        private void DrawNoOrganizations()
        {
            this.StackContent.Children.Add(new Label { Text="Your account is not associated with any companies"});
			this.StackContent.Children.Add(new Label { Text = "Please have your employer invite you to their company" });
			var logoutBt = new Button { Text="Logout"};
			logoutBt.Command = ViewModel.LogoutCommand;
			this.StackContent.Children.Add(logoutBt);
        }

        /// <summary>
        /// Appends one button per invite, labelled with the company name, after whatever
        /// StackContent already holds; an empty list adds nothing.
        /// </summary>
        private void DrawCompanyInvites(List<Company> companyInvites)
        {
            foreach(var c in companyInvites)
            {
                this.StackContent.Children.Add(new Button { Text = c.Name });
            }
        }
    }
}
