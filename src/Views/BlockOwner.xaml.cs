/*
 * Shows one block's header details and its member list, loaded from the HTTP service at
 * InitData.URL. Users whose InitData.UserType is 0, 4 or 8 can also add, edit and delete members,
 * or add a member to a committee. The constructor stores the block id and starts three loads
 * without waiting for them: the header, the member rows and the picker options. A row's context
 * menu records the chosen member in mMemberID, and the save, delete and committee handlers then
 * read it. The add button resets mMemberID to 0 and empties the form. After a successful change
 * the page reloads from the server.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MyResident.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockOwner : ContentPage
    {
        /// <summary>
        /// mBlockID is set once, in the constructor, and goes into every block query. mMemberID
        /// holds the member chosen for edit, delete or committee, and is 0 when adding.
        /// </summary>
        int mBlockID  = 0;
        int mMemberID = 0;

        /// <summary>
        /// Holds the last block response, of which only the first entry is displayed.
        /// </summary>
        ObservableCollection<_BlockMaster> BlockOwnerData;

        /// <summary>
        /// One flag shared by every cell to alternate row colours. It is never reset, so its value
        /// carries over between reloads.
        /// </summary>
        bool isRowEven = false;

        public BlockOwner(int BlockID)
        {
            InitializeComponent();
            BindingContext = this;
            // The title is restored on each Appearing because row selection blanks it before
            // navigating away.
            Appearing += _Appring;

            mBlockID = BlockID;

            // These async void calls are not awaited, so all three run at once and finish in any
            // order.
            LoadData  ();
            LoadChildRecords ();
            LoadPickerData();

            // The same three user types also gate row navigation and the row context menus.
            if (InitData.UserType == 0 || InitData.UserType == 4 || InitData.UserType == 8) 
            {
                FloatingActionButton.IsVisible = true;
                BtnDelete.IsVisible = true;
            }
        }
        void _Appring(object sender, EventArgs e)
        {
            this.Title = "Owner/Members";
        }

        protected async void LoadData()
        {
            overlay.IsVisible = true;
            try
            {
                var client = new HttpClient();
                // The body is parsed as a JSON list of _BlockMaster whatever the status code; a
                // body that doesn't parse throws into the catch and is shown as an alert.
                var response = await client.GetAsync(InitData.URL + "block?id=" + mBlockID.ToString());

                var content = await response.Content.ReadAsStringAsync();
                var JSonData = JsonConvert.DeserializeObject<List<_BlockMaster>>(content);
                BlockOwnerData = new ObservableCollection<_BlockMaster>(JSonData);

                if (BlockOwnerData.Count > 0)
                {
                    // Only the first record fills the header; with an empty list the labels keep
                    // whatever they showed before.
                    _BlockMaster item = BlockOwnerData.FirstOrDefault();

                    BlockNo.Text = item.BlockNo;
                    FirstName.Text = item.FirstName;
                    SecondName.Text = item.SecondName;
                }
            }
            catch(Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
            overlay.IsVisible = false;
        }

        protected async void LoadChildRecords()
        {
            try
            {
                var client = new HttpClient();
                // Member rows come from the generic sql endpoint; Json.NET fills MemberMaster by
                // matching the column names to property names.
                var response = await client.GetAsync(InitData.URL + "sql?query=select MemberID, BlockID, MemberName, MemberType, ContactNo, alternateno, whatsappno, Email, Active from membermst where blockid=" + mBlockID.ToString());

                var content = await response.Content.ReadAsStringAsync();
                var JSonData = JsonConvert.DeserializeObject<List<MemberMaster>>(content);

                ObservableCollection<MemberMaster> _MemberData = new ObservableCollection<MemberMaster>(JSonData);

                // Replacing ItemsSource rebuilds the cells, which raises their
                // BindingContextChanged and Appearing handlers again.
                ListDetail.ItemsSource = _MemberData;
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
        }
        void ListDetail_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end raises this event again with null, which this
            // check ignores.
            if (e.SelectedItem != null)
            {
                if (InitData.UserType == 0 || InitData.UserType == 4 || InitData.UserType == 8)
                {
                    this.Title = "";

                    // The selected member's id is written to the shared InitData.mLoginID before
                    // DashBoardDetail is pushed.
                    InitData.mLoginID = (int)((MemberMaster)e.SelectedItem).MemberID;
                    Navigation.PushAsync(new DashBoardDetail());
                }
            }
            // Resetting the selection lets the same row be tapped again.
            ListDetail.SelectedItem = null;
        }

        void ListDetail_Refreshing(object sender, EventArgs e)
        {
            // LoadChildRecords returns at its first await, so IsBusy goes back to false before the
            // rows arrive.
            this.IsBusy = true;
            LoadChildRecords();
            this.IsBusy = false;
        }

        void OnBindingContextChanged(object sender, EventArgs e)
        {
            base.OnBindingContextChanged();

            // This checks the page's BindingContext, which the constructor set to the page itself;
            // the cell is sender.
            if (BindingContext == null)
                return;

            var item = (ViewCell)sender;
            MemberMaster data = ((ViewCell)sender).BindingContext as MemberMaster;

            // Clearing first stops a reused cell from collecting duplicate menu items each time
            // its context changes.
            item.ContextActions.Clear();

            if (data != null)
            {
                if (InitData.UserType == 0 || InitData.UserType == 4 || InitData.UserType == 8)
                {
                    var menuItem = new MenuItem();
                    menuItem.Clicked += MenuItem_Edit_Clicked;
                    menuItem.Text = "Edit";

                    menuItem.IsDestructive = true; // red background
                    // The bound member travels as CommandParameter, so the click handler reads it
                    // without relying on list selection.
                    menuItem.CommandParameter = item.BindingContext;

                    item.ContextActions.Add(menuItem);

                    menuItem = new MenuItem();
                    menuItem.Clicked += MenuItem_AddCommittee_Clicked;
                    menuItem.Text = "Add in Committee";

                    menuItem.IsDestructive = true; // red background
                    menuItem.CommandParameter = item.BindingContext;

                    item.ContextActions.Add(menuItem);
                }
            }
        }
        void MenuItem_Edit_Clicked(object sender, EventArgs e)
        {
            MemberMaster item = (MemberMaster)((MenuItem)sender).CommandParameter;
            // Stored so that a later save or delete targets this member.
            mMemberID = (int)item.MemberID;

            MemberName.Text = item.MemberName;
            ContactNo.Text  = item.ContactNo;
            alternateno.Text = item.alternateno;
            whatsappno.Text = item.whatsappno;
            Email.Text      = item.Email;

            // IndexOf gives -1 when the member type is not among the picker items, which leaves
            // nothing selected.
            picMemberType.SelectedIndex = picMemberType.Items.IndexOf(item.MemberType);
            swActive.IsToggled = item.Active;

            EnableDisable_AddEdit(true);
            AddEdit_Data.IsVisible = true;
        }

        void MenuItem_AddCommittee_Clicked(object sender, EventArgs e)
        {
            MemberMaster item = (MemberMaster)((MenuItem)sender).CommandParameter;
            mMemberID = (int)item.MemberID;
            // Only the id is recorded; the description entry keeps any earlier text.
            Add_Committee.IsVisible = true;
        }

        /// <summary>
        /// alternateno and whatsappno are not switched here.
        /// </summary>
        void EnableDisable_AddEdit(bool status)
        {
            BtnSave.IsVisible = status;
            MemberName.IsEnabled = status;
            ContactNo.IsEnabled = status;
            Email.IsEnabled = status;
            picMemberType.IsEnabled = status;
            swActive.IsEnabled = status;
        }

        void BtnSave_Clicked(object sender, EventArgs e)
        {
            bool isError = false;
            // The name must have at least 5 characters, spaces included; for example "abcd" (4)
            // fails and is highlighted in red instead of being saved.
            if (MemberName.Text == null) 
            {
                isError = true;
            }
            else if (MemberName.Text.Length < 5)
            {
                isError = true;
            }

            if (isError == false)
            {
                AddUpdateData();
            }
            else
            {
                MemberName.BackgroundColor = Color.Red;
                MemberName.TextColor = Color.White;
                MemberName.Focus();
            }
        }

        protected async void BtnDelete_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The statement targets the member in mMemberID. That is 0 after the add button,
                // or before any row menu has been used.
                string sql = String.Format("Delete from membermst where memberid={0}", mMemberID.ToString());

                overlay.IsVisible = true;
                var client = new HttpClient();
                var response = await client.GetAsync(InitData.URL + "sql?query=" + sql);
                // A non-success status throws into the catch, which hides the overlay, shows the
                // message and skips the reloads.
                response.EnsureSuccessStatusCode();
                var content = await response.Content.ReadAsStringAsync();

                // Both reloads start without being awaited.
                LoadData();
                LoadChildRecords();
              
                overlay.IsVisible = false;
                
            }
            catch (Exception ex) { IsBusy = false; overlay.IsVisible = false; await DisplayAlert("Error", ex.Message, "Ok"); }
        }
        void BtnClose_Clicked(object sender, EventArgs e)
        {
            AddEdit_Data.IsVisible = false;
        }
        protected async void AddUpdateData()
        {
            try
            {
                overlay.IsVisible = true;

                // Every form field is posted to Block/BlockMember. A memberid of 0 comes from the
                // add button, and any other value from the Edit menu.
                var values = new Dictionary<string, string> {
                    {"memberid",    mMemberID.ToString()},
                    {"blockid" ,    mBlockID.ToString()},
                    {"membername",  this.MemberName.Text },
                    {"contactno" ,  this.ContactNo.Text },
                    {"alternateno" ,this.alternateno.Text },
                    {"whatsappno",  this.whatsappno.Text },
                    {"membertype",  picMemberType.Items[picMemberType.SelectedIndex] },
                    {"email",       this.Email.Text },
                    {"active",      swActive.IsToggled.ToString() }
                };

                var content = new FormUrlEncodedContent(values);
                var client = new HttpClient();
                var response = await client.PostAsync(InitData.URL + "Block/BlockMember", content);
                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();
                AddEdit_Data.IsVisible = false;

                // The server's reply text is shown as it was returned.
                await DisplayAlert("Information", responseString, "Ok");

                LoadData();
                LoadChildRecords();

                overlay.IsVisible = false;
            }
            catch (Exception ex) { IsBusy = false; overlay.IsVisible = false; await DisplayAlert("Error", ex.Message, "Ok"); }
        }
        void FloatingActionButton_Clicked(object sender, EventArgs e)
        {
            // A zero id marks add mode; the fields are cleared, the first picker item is chosen
            // and Active is switched on.
            mMemberID = 0;
            MemberName.Text = "";
            ContactNo.Text = "";
            alternateno.Text = "";
            whatsappno.Text = "";
            Email.Text = "";

            picMemberType.SelectedIndex = 0;   
            swActive.IsToggled = true;

            EnableDisable_AddEdit(true);
            AddEdit_Data.IsVisible = true;
        }

        async void LoadPickerData()
        {
            overlay.IsVisible = true;
            try
            {
                var client = new HttpClient();
                // The query returns exactly two rows, Owner and Tenant, and each is deserialized
                // into ClsMemberType.
                var response = await client.GetAsync(InitData.URL + "sql?query=select 'Owner' as membertype union all select 'Tenant'");

                var content = await response.Content.ReadAsStringAsync();

                var JSonData = JsonConvert.DeserializeObject<List<ClsMemberType>>(content);
                ObservableCollection<ClsMemberType> _MemberType = new ObservableCollection<ClsMemberType>(JSonData);

                // On an empty result the picker keeps its previous source; any exception is
                // swallowed without a message.
                if (_MemberType.Count > 0)
                {
                    picMemberType.ItemsSource = _MemberType;
                }
            }
            catch (Exception) { }
            overlay.IsVisible = false;
        }
  
        void Cell_Appearing(object sender, EventArgs e)
        {
            // Alternate row colour on the ListView
            var viewCell = (ViewCell)sender;
            // Only cells still at the default colour get painted, so a cell that was coloured once
            // keeps its colour when it appears again.
            if (viewCell.View != null && viewCell.View.BackgroundColor == Color.Default)
            {
                if (isRowEven)
                {
                    viewCell.View.BackgroundColor = Color.LightGray;
                }
                else
                {
                    viewCell.View.BackgroundColor = Color.White;
                }
                // Alernate the flag
                isRowEven = !isRowEven;
            }
        }

        async void BtnCommittee_Save_Clicked(object sender, EventArgs e)
        {
            overlay.IsVisible = true;
            try
            {
                // Single quotes in the description are doubled to keep the SQL string literal
                // closed, so it's becomes it''s; a null description is sent as empty.
                string query = "Insert into Committee (memberid, description) values("
                                        + mMemberID.ToString() + ",'"
                                        + (Description.Text ?? "").Replace("'", "''") + "')";

                var values = new Dictionary<string, string> { { "sql", query } };
                var content = new FormUrlEncodedContent(values);

                var client = new HttpClient();
                // The statement goes as a form field named sql in a POST, unlike the GET queries
                // elsewhere on this page.
                var response = await client.PostAsync(InitData.URL + "sql", content);
                response.EnsureSuccessStatusCode();

                // Only the block header is reloaded; the member list is left as it is.
                LoadData();
                Add_Committee.IsVisible = false;
            }
            catch (Exception ex) { await DisplayAlert("Error", ex.Message, "Ok"); }
            overlay.IsVisible = false;
        }
        void BtnCommittee_Close_Clicked(object sender, EventArgs e)
        {
            // Hides the panel without clearing the description.
            Add_Committee.IsVisible = false;
        }
    }
}
