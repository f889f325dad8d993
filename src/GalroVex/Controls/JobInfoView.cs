/*
 * A scrollable form that lets the user pick the client for a WorkItViewModel's job, shows that
 * job's address, and offers a button for adding a client. UpdateInfo rebuilds the whole form from
 * ViewModel, and it runs again each time the view's width changes, because label widths are
 * computed from Width. Choosing a client loads it from the local database, or else fetches it from
 * the cloud service and stores it locally. The client is then put on the job, the job is saved as
 * a bid when the client has a location, and the address labels are refreshed. The picker's first
 * entry is a "Select Client" placeholder, so picker index i stands for ViewModel.Clients[i - 1].
 */
using System;
using System.Linq;
using GalroVex.ViewModels;
using Xamarin.Forms;
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.Cloud;
using GalroVex.Core;
using GalroVex.CloudDbMap;
using SQLiteNetExtensions.Extensions;

namespace GalroVex.Controls
{
    public class JobInfoView : ScrollView
    {
        /// <summary>
        /// The view's only content; UpdateInfo clears it and fills it again.
        /// </summary>
        StackLayout layout;
        /// <summary>
        /// The picker and the four value labels are created anew on each UpdateInfo. ClientAdded
        /// and PickerIndexChanged use them, so both need UpdateInfo to have run at least once with
        /// ViewModel set.
        /// </summary>
        Picker ClientPicker;
        Label address1, city, state, zip;
        public JobInfoView ()
        {
            layout = new StackLayout {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20, 20, 20, 20)
            };
            Content = layout;
        }

        /// <summary>
        /// Must be set before the width changes, because UpdateInfo builds nothing while this is
        /// null.
        /// </summary>
        public WorkItViewModel ViewModel { get; set; }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // The form is rebuilt on width changes because label widths come from Width. For a
            // width of 360, the value labels request 200 and the caption labels 120.
            if (propertyName == WidthProperty.PropertyName)
                UpdateInfo();
        }

        public void SubscribeToMessages()
        {
            // The handler ignores the sender and reads ViewModel.Client. It is called for a
            // "ClientAdded" message from any WorkItViewModel, until UnsubscribeToMessages is
            // called.
            MessagingCenter.Subscribe<WorkItViewModel>(this, "ClientAdded", (sender) => {
                ClientAdded();
            });
        }

        public void UnsubscribeToMessages()
        {
            MessagingCenter.Unsubscribe<WorkItViewModel>(this, "ClientAdded");
        }

        void ClientAdded()
        {
            // Selecting the new last entry raises SelectedIndexChanged. PickerIndexChanged then
            // reads Clients[Count - 1] of the picker's item count, so the right client loads only
            // when the new client is also the last entry in ViewModel.Clients.
            ClientPicker.Items.Add(ViewModel.Client.Name);
            ClientPicker.SelectedIndex = ClientPicker.Items.Count - 1;
        }

        /// <summary>
        /// Runs on each picker selection change. Only indices from 1 to Clients.Count load a
        /// client. Index 0 clears ViewModel.Client. An index above Count changes nothing. In every
        /// case the "UpdateInfo" message is still sent at the end.
        /// </summary>
        async void PickerIndexChanged(object sender, EventArgs args)
        {
            int selectedIndex = ClientPicker.SelectedIndex;

            if (selectedIndex > 0 && selectedIndex <= ViewModel.Clients.Count)
            {
                // Index 0 is the placeholder, hence the -1. With three clients, picker index 2
                // selects Clients[1].
                var clientID = ViewModel.Clients[selectedIndex - 1].ID;

                var db = DatabaseConnection.Instance;
                // The local database is checked first. The list entry's ID is matched against the
                // stored Client's Id.
                Client client = await db.Table<Client>().Where(s => s.Id == clientID).FirstOrDefaultAsync();

                if (client == null)
                {
                    // If the client is not stored locally, it is fetched for the current company
                    // and saved. This needs CurrentCompany.Id to have a value, because reading
                    // Value of an empty nullable throws.
                    var cloudProvider = IoC.Resolve<IGalroVexCloud>();
                    var companyID = ViewModel.CurrentCompany.Id.Value;
                    var clientDTO = await cloudProvider.GetCompanyClient(companyID, clientID);
                    client = await SaveFromCloud.CompanyClient(clientDTO, companyID);
                }

                // Loads the client's related records, such as Location, so that the location test
                // below sees them.
                await db.GetChildrenAsync(client);

                ViewModel.Client = client;

                ViewModel.Job.ClientId = client.Id;

                // The job is saved as a bid only when the client has a location. Otherwise
                // ClientId is set on the job but not saved here, and the job drops the previous
                // client's location, so the address labels are emptied.
                if (client.Location != null)
                {
                    ViewModel.Job.Location = client.Location;
                    ViewModel.Job.LocationId = client.Location.Id;

                    await ViewModel.SaveJobAsBid(ViewModel.Job);

                    address1.Text = ViewModel.Job.Location.Street1;
                    city.Text = ViewModel.Job.Location.City;
                    state.Text = ViewModel.Job.Location.State;
                    zip.Text = ViewModel.Job.Location.Zip;
                }
                else
                {
                    ViewModel.Job.Location = null;
                    ViewModel.Job.LocationId = null;
                    address1.Text = city.Text = state.Text = zip.Text = String.Empty;
                }
            } else if (selectedIndex <= 0) {
                ViewModel.Client = null;
            } 
            // Sent after every selection change, whether or not a client was loaded.
            MessagingCenter.Send<JobInfoView>(this, "UpdateInfo");
        }

        /// <summary>
        /// Does nothing when ViewModel is null. Otherwise it drops all current children and builds
        /// the picker, the address grid and the add-client row again.
        /// </summary>
        public void UpdateInfo()
        {
            if (ViewModel != null)
            {
                layout.Children.Clear();

                BoxView boxView = null;
                // On iOS, a zero-height BoxView is kept and added as the last child at the end of
                // the rebuild.
                if (Device.OS == TargetPlatform.iOS)
                    boxView = new BoxView { HeightRequest = 0 };

                layout.Children.Add(new Label
                {
                    Text = "Client",
                    FontSize = Device.OnPlatform(18, 16, 0),
                    FontAttributes = FontAttributes.Bold
                });

                // Each rebuild replaces the picker, and the PickerIndexChanged handler is attached
                // only to the new one.
                ClientPicker = new Picker();
                ClientPicker.Items.Add("Select Client");

                Client currentClient = ViewModel.Client;
                // currentIndex holds the position in Clients of the current client, or -1 when there is none.
                int currentIndex = -1;
                // When Clients is null, the picker holds only the placeholder and the selection
                // stays at 0.
                if (ViewModel.Clients != null)
                {
                    for (int i = 0; i < ViewModel.Clients.Count; i++)
                    {
                        var client = ViewModel.Clients[i];

                        // The currentIndex == -1 test keeps the first match when several clients share an Id.
                        if (currentClient != null &&
                             currentClient.Id == client.ID
                             && currentIndex == -1) {
                            currentIndex = i;
                        }
                        ClientPicker.Items.Add(client.Name);
                    }
                }
                layout.Children.Add(ClientPicker);

                // Both assignments produce the same index: the placeholder 0 when there is no
                // match, otherwise the match's position plus one. For example, a current client at
                // Clients[2] gives index 3.
                ClientPicker.SelectedIndex = currentIndex + 1;
                ClientPicker.SelectedIndex = currentIndex == -1? 0 : currentIndex + 1;

                // Value labels request two thirds of the view width minus 40. They show text only
                // when a client is selected and the job has a location.
                address1 = new Label
                {
                    FontSize = Device.OnPlatform(14, 14, 0),
                    XAlign = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    WidthRequest = ((Width * 2) / 3) - 40,
                    Text = ViewModel.Client != null && ViewModel.Job.Location != null ? ViewModel.Job.Location.Street1 : String.Empty
                };

                city = new Label
                {
                    FontSize = Device.OnPlatform(14, 14, 0),
                    XAlign = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    WidthRequest = ((Width * 2) / 3) - 40,
                    Text = ViewModel.Client != null && ViewModel.Job.Location != null ? ViewModel.Job.Location.City : String.Empty
                };

                state = new Label
                {
                    FontSize = Device.OnPlatform(14, 14, 0),
                    XAlign = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    WidthRequest = ((Width * 2) / 3) - 40,
                    Text = ViewModel.Client != null && ViewModel.Job.Location != null ? ViewModel.Job.Location.State : String.Empty
                };

                zip = new Label
                {
                    FontSize = Device.OnPlatform(14, 14, 0),
                    XAlign = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    WidthRequest = ((Width * 2) / 3) - 40,
                    Text = ViewModel.Client != null && ViewModel.Job.Location != null ? ViewModel.Job.Location.Zip : String.Empty
                };

                // The caption column takes 35 of every 100 star units of width and the value
                // column 65. Each declared row is a fixed 20 units high.
                var infoLayout = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(.35, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(.65, GridUnitType.Star) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute)},                         new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute)},
                        new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute)},
                        new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute)},
                    },

                    Padding = new Thickness(20, 0, 20, 0)
                };

                // Caption labels request one third of the view width.
                infoLayout.Children.Add(new Label
                {
                    Text = "Address 1",
                    FontSize = Device.OnPlatform(14, 14, 0),
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = Width/3,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                }, 0, 0);

                infoLayout.Children.Add(address1, 1, 0);

                infoLayout.Children.Add(new Label
                {
                    Text = "City",
                    FontSize = Device.OnPlatform(14, 14, 0),
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = Width/3,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                }, 0, 2);

                infoLayout.Children.Add(city, 1, 2);

                infoLayout.Children.Add(new Label
                {
                    Text = "State",
                    FontSize = Device.OnPlatform(14, 14, 0),
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = Width/3,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                }, 0, 3);

                infoLayout.Children.Add(state, 1, 3);

                infoLayout.Children.Add(new Label
                {
                    Text = "Zip",
                    FontSize = Device.OnPlatform(14, 14, 0),
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = Width/3,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                }, 0, 4);

                infoLayout.Children.Add(zip, 1, 4);

                layout.Children.Add(infoLayout);

                // The handler is attached only after the initial selection is set. This way the
                // rebuild does not itself trigger a client load, a database save or another
                // "UpdateInfo" message.
                ClientPicker.SelectedIndexChanged += PickerIndexChanged;

                var addClientLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(20, 0, 20, 0),
                    Children = {
                        new Label
                        {
                            // A fixed font size of 10 on every platform, unlike the other labels,
                            // which use OnPlatform.
                            FontSize = 10,
                            TextColor = AppConstants.SecondaryBorderColor,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center,
                            Text = "Add new client here",
                            YAlign = TextAlignment.Center
                        }
                    }
                };

                // Tapping the add button runs the view model's AddClientViewCommand.
                addClientLayout.Children.Add(new ImageButton
                {
                    WidthRequest = 44,
                    ImageHeightRequest = 44,
                    ImageWidthRequest = 44,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Source = ImageSource.FromFile("icon_add"),
                    Command = ViewModel.AddClientViewCommand
                });

                layout.Children.Add(addClientLayout);

                // The iOS spacer is added last, below the add-client row.
                if (Device.OS == TargetPlatform.iOS)
                    layout.Children.Add(boxView);
            }
        }
    }
}
