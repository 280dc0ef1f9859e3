/*
 * Drives the app through scripted screen commands for sign-in, the home page, the side menu and
 * the dashboard tiles. Each test checks the returned screen text, the current page type, any
 * pending alert and the database rows behind each action. Rows seeds or alters data before Start.
 * Do issues the commands and returns the screen, and Scalar and Rows read back what the app wrote.
 * StopApi cuts the network partway through a test to exercise failure paths, and Phone exposes the
 * page, the alert and anything dialled, opened or shared.
 */
using System.Linq;
using System.Text.RegularExpressions;
using MyResident.Views;
using Xunit;

namespace MyResident.Tests
{
    /// <summary>Jobs 2-12: sign-in, the home page, the side menu and the dashboard tiles.</summary>
    public class HomeTests : AppTest
    {
        /// <summary>
        /// Reads the one-time code the app stored for the member, so sign-in tests type the real
        /// OTP rather than a fixed one; the member id is spliced directly into the query text.
        /// </summary>
        string Otp(int member) => (string)Scalar($"select otp from membermst where memberid = {member}");

        /// <summary>The side menu's entries; the menu is closed again.</summary>
        string[] Menu()
        {
            // Opens the menu and keeps every line made of leading spaces, a number, a colon and a
            // space, taking the text after it; the optional carriage return is dropped so entries
            // compare equal with Windows line endings. For a line "  3: Phone Book" the entry is
            // "Phone Book".
            var entries = Regex.Matches(Do("menu"), @"^ +\d+: (.+?)\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
            // Closes the menu again so the next command acts on the page beneath, not on an open
            // menu.
            Do("back");
            return entries;
        }

        /// <summary>
        /// Builds one insert whose start and end dates are today at midnight, shifted by the given
        /// day counts with SQLite date modifiers. For example, fromDays -3 and toDays 2 give a
        /// notice that began three days ago and ends in two, while 0 and -1 give one that has
        /// already ended. The text goes inside single quotes unescaped, so it must not contain one.
        /// </summary>
        string Notice(string text, int fromDays, int toDays) =>
            $"insert into noticeboard(noticedate, onboard, enddate) values (date('now','localtime','{fromDays} day') || ' 00:00:00', '{text}', date('now','localtime','{toDays} day') || ' 00:00:00');";

        // ---- 2. Sign in ----

        [Fact]
        public void SignInWithMobileAndOtpReachesTheDashboardAndIsRemembered()
        {
            // Start with no member shows the sign-in page; typing the mobile number and then
            // member 2's stored OTP should land on the dashboard.
            Start();
            Do("type txtMobile 9000000002");
            string screen = Do("type txtOTP " + Otp(2));
            Assert.IsType<DashBoardDetail>(Phone.Page);
            Assert.Contains("LoginAs: Kiran Rao", screen);
            // Quitting and starting again without signing in still shows the member's name, which
            // is how the test proves the sign-in was remembered.
            Do("quit");
            Assert.Contains("LoginAs: Kiran Rao", Start());
        }

        [Fact]
        public void SignInRefusesAnUnknownNumberAndAWrongOtpButTakesTheAlternateNumber()
        {
            Start();
            // An unregistered number is refused with an alert before any OTP is asked for.
            Do("type txtMobile 9999999999");
            Assert.Equal("Error...!: Mobile No. not registered", Phone.Alert);
            // Each alert is dismissed before the next command; a wrong code keeps the user on the
            // sign-in page.
            Do("alert", "type txtMobile 9000000002", "type txtOTP 0000");
            Assert.Equal("Error: Wrong OTP", Phone.Alert);
            Do("alert");
            Assert.IsType<MainPage>(Phone.Page);
            // 9000000012 is member 2's alternate number, shown as AlternateNo on the profile, so
            // member 2's OTP is accepted with it.
            Do("type txtMobile 9000000012");
            Do("type txtOTP " + Otp(2));
            Assert.IsType<DashBoardDetail>(Phone.Page);
        }

        // ---- 3. Home ----

        [Fact]
        public void HomeShowsTheNameTheDuesAndTheFirstCurrentNoticeOnce()
        {
            // Of the three notices, the first two cover today and the third ended yesterday. The
            // test expects the water-cut notice as the alert, and no alert after going Home
            // through the menu, so the notice is shown once per start.
            Rows(Notice("Lift service on Monday", -3, 2) + Notice("Water cut on Sunday", -1, 1) + Notice("Old news", 0, -1));
            string screen = Start(2);
            Assert.Equal("Information: Water cut on Sunday", Phone.Alert);
            Assert.Contains("LoginAs: Kiran Rao", screen);
            // The pending 12000 is member 2's due in the seeded data; the next test clears exactly
            // that amount with one receipt.
            Assert.Contains("PendMain: Your Pending Rs. 12000, pay as soon as possible", screen);
            Do("alert", "menu Home");
            Assert.IsType<DashBoardDetail>(Phone.Page);
            Assert.Null(Phone.Alert);
        }

        [Fact]
        public void HomeThanksAMemberWithoutDuesAndHidesDuesWhenMaintenanceIsOff()
        {
            // A single receipt of 12000 for block 2 in 2025-2026 pays the whole due, which turns
            // the dues line into the thank-you text.
            Rows("insert into maintreceipts(blockid, yearfromto, recno, recdate, amount) values (2, '2025-2026', 'R-1', '2025-05-01 00:00:00', 12000)");
            Assert.Contains("PendMain: You don't have any dues, Thank You", Start(2));
            Do("quit");
            // With the maintenance switch off, the dues line disappears entirely rather than
            // showing zero.
            Rows("update switches set enabled = 0 where name = 'maintenance'");
            string screen = Start(2);
            Assert.Contains("LoginAs: Kiran Rao", screen);
            Assert.DoesNotContain("PendMain", screen);
        }

        // ---- 4. Side menu ----

        [Fact]
        public void MenuOfAMemberFollowsTheRightsAndOpensThePickedPage()
        {
            // Member 2 is a plain member, so the menu offers member pages but none of the admin
            // entries checked below.
            Start(2);
            var menu = Menu();
            Assert.Contains("Hall Booking", menu);
            Assert.Contains("Maintenance Funds", menu);
            Assert.DoesNotContain("Notice Board", menu);
            Assert.DoesNotContain("Voter List", menu);
            Assert.DoesNotContain("Active Users", menu);
            // Picking an entry by its text opens the matching page type and also sets its title.
            Do("menu Phone Book");
            Assert.IsType<PhoneBook>(Phone.Page);
            Assert.Equal("Phone Book", Phone.Page.Title);
        }

        [Fact]
        public void MenuFollowsTheFeatureSwitchesAndEachUserType()
        {
            // The hall-booking and complaint entries vanish with their switches. Maintenance Funds
            // stays for the secretary, member 5, even though the maintenance switch is also off.
            Rows("update switches set enabled = 0 where name in ('hallbooking', 'complaint', 'maintenance')");
            Start(5);
            var secretary = Menu();
            Assert.Contains("Maintenance Funds", secretary);
            Assert.Contains("User Rights", secretary);
            Assert.DoesNotContain("Hall Booking", secretary);
            Assert.DoesNotContain("Complaint", secretary);
            Assert.DoesNotContain("Voter List", secretary);
            Do("quit");
            // Member 9 sees the voter list but neither the treasury entry nor the user-rights
            // entry.
            Start(9);
            var electionDesk = Menu();
            Assert.Contains("Voter List", electionDesk);
            Assert.DoesNotContain("Maintenance Funds", electionDesk);
            Assert.DoesNotContain("User Rights", electionDesk);
        }

        // ---- 5. Block details ----

        [Fact]
        public void BlockDetailsShowsTheFlatAndTakesAMaintenanceReceipt()
        {
            // Member 4 sees its own flat and share certificate, and on the maintenance tab it gets
            // the add button that member 2 lacks further down.
            Start(4);
            string screen = Do("tap Block Details");
            Assert.Contains("txtName1: Meera Iyer", screen);
            Assert.Contains("txtContactNo: 9000000004", screen);
            Assert.Contains("lblShareRecNo: Rec. No. : SF-4", screen);
            Assert.Contains("lblShareRecAmount: Amount : 500", screen);
            Do("tab MAINTENANCE");
            // The new receipt form fills the amount with the full due of 12000.
            screen = TapAdd();
            Assert.Contains("Entry TxtAmount: \"12000\"", screen);
            // Cheque type CH takes a bank name; after saving, the receipt heads the list as row 0.
            Do("type TxtRecNo R-77", "pick PicRecType CH", "type TxtBankName City Bank", "tap Save");
            Assert.Equal("Information...: Receipt added", Phone.Alert);
            Assert.Contains("0: R-77 |", Do("alert"));
            // Rows returns each column as its SQLite type, so integers come back as long and the
            // amount as double; recdby 4 records the signed-in member as the receiver.
            Assert.Equal(new object[] { 4L, "2025-2026", "CH", 12000.0, "City Bank", 4L },
                Rows("select blockid, yearfromto, rectype, amount, bankname, recdby from maintreceipts where recno = 'R-77'").Single());
        }

        [Fact]
        public void ReceiptNeedsARecNoAndAFullAmountAndTheTreasurersRights()
        {
            Start(4);
            Do("tap Block Details", "tab MAINTENANCE");
            TapAdd();
            // Saving an empty form, and then one whose amount of 50 falls short of the 12000 due,
            // is refused silently: no alert, the Save button still on screen and no row written.
            Do("tap Save");
            string screen = Do("type TxtRecNo R-78", "type TxtAmount 50", "tap Save");
            Assert.Contains("Button BtnSave [Save]", screen);
            Assert.Null(Phone.Alert);
            Assert.Equal(0L, Scalar("select count(*) from maintreceipts"));
            Do("quit");
            // Member 2 still sees the maintenance tab but without the add icon, having no rights
            // to take receipts.
            Start(2);
            screen = Do("tap Block Details", "tab MAINTENANCE");
            Assert.Contains("[MAINTENANCE]", screen);
            Assert.DoesNotContain("icon_add.png", screen);
        }

        [Fact]
        public void BlockDetailsReceiptThatFailsToSaveIsToldAndKept()
        {
            Start(4);
            Do("tap Block Details", "tab MAINTENANCE");
            TapAdd();
            // The network stops only after the form is open, so just the save fails; the error
            // alert plus the kept receipt number show the form survives a failed request.
            StopApi();
            Do("type TxtRecNo R-79", "tap Save");
            Assert.StartsWith("Error: ", Phone.Alert);
            Assert.Contains("Entry TxtRecNo: \"R-79\"", Do("alert"));
        }

        [Fact]   // jobs 5-7: with the network gone, each of the member's own pages says its data failed to load
        public void OwnPagesThatFailToLoadSaySo()
        {
            Start(1);
            StopApi();
            // Each tile's failed load raises at least one error alert. All alerts are dismissed so
            // that back acts on the page and not on an alert.
            foreach (var tile in new[] { "Block Details", "Family Details", "Vehicle Details" })
            {
                Do("tap " + tile);
                Assert.StartsWith("Error: ", Phone.Alert);
                while (Phone.Alert != null) Do("alert");
                Do("back");
            }
        }

        // ---- 6. Family details ----

        [Fact]
        public void FamilyMemberIsAddedEditedAndDeleted()
        {
            Start(1);
            Do("tap Family Details");
            TapAdd();
            // The name is typed in lower case; the list shows it capitalised as Ravi Verma, with
            // an empty EPIC ID.
            Do("type MemberName ravi verma", "pick picGender Male", "pick picRelation Spouse", "pick picBloodGroup B+", "tap Save");
            Assert.Equal("Message: Family member added", Phone.Alert);
            Assert.Contains("Ravi Verma | EPIC ID :  | Spouse", Do("alert"));
            // Tapping the row reopens the form, and saving updates that same record instead of
            // adding another.
            Do("row Ravi Verma", "type MemberName Ravi K Verma", "tap Save");
            Assert.Equal("Message: Family member updated", Phone.Alert);
            Do("alert");
            // Occupation was never picked, and it is stored as None.
            Assert.Equal(new object[] { "Male", "Spouse", "B+", "None" },
                Rows("select gender, relation, bloodgroup, occupation from submember where memberid = 1 and membername = 'Ravi K Verma'").Single());
            Do("row Ravi K Verma", "tap Delete");
            // The delete alert has an empty title, hence the leading colon.
            Assert.Equal(": Family member deleted", Phone.Alert);
            string screen = Do("alert");
            Assert.Contains("Rohan Verma | EPIC ID : ZZA0000002 | Spouse", screen);
            Assert.DoesNotContain("Ravi K Verma", screen);
            Assert.Equal(0L, Scalar("select count(*) from submember where membername like 'Ravi%'"));
        }

        [Fact]
        public void MemberEditsOwnFamilyWithoutDeleteOrVoterFieldsAndAShortNameIsRefused()
        {
            Start(2);
            // A plain member opens a family row without the delete button or the voter fields.
            string screen = Do("tap Family Details", "row Lata Rao");
            Assert.Contains("Entry MemberName: \"Lata Rao\"", screen);
            Assert.DoesNotContain("BtnDelete", screen);
            Assert.DoesNotContain("VoterID", screen);
            // "Lata" alone is too short for a name: the form keeps it, no alert appears and the
            // stored name stays Lata Rao.
            Assert.Contains("Entry MemberName: \"Lata\"", Do("type MemberName Lata", "tap Save"));
            Assert.Null(Phone.Alert);
            Assert.Equal(1L, Scalar("select count(*) from submember where membername = 'Lata Rao'"));
        }

        [Fact]
        public void DeletingTheLastFamilyMemberEmptiesTheListAndAFailedSaveKeepsTheForm()
        {
            // Leaves Asha Verma as member 1's only family member, so deleting her empties the
            // list.
            Rows("delete from submember where memberid = 1 and membername <> 'Asha Verma'");
            Start(1);
            Do("tap Family Details", "row Asha Verma", "tap Delete");
            Assert.Contains("listDetail: 0 rows", Do("alert"));
            TapAdd();
            Do("type MemberName ravi verma");
            // The network stops only after typing, so the typed name, already capitalised, must
            // survive the failed save.
            StopApi();
            Do("tap Save");
            Assert.StartsWith("Error: ", Phone.Alert);
            Assert.Contains("Entry MemberName: \"Ravi Verma\"", Do("alert"));
        }

        // ---- 7. Vehicle details ----

        [Fact]
        public void VehicleIsAddedEditedAndDeleted()
        {
            Start(1);
            Do("tap Vehicle Details");
            TapAdd();
            // The lower-case name and number are stored and shown as City and ZZ01AB9999.
            Do("pick picCompany Honda", "pick picType Car", "type Name city", "type Number zz01ab9999", "tap Save");
            Assert.Equal("Message: Vehicle added", Phone.Alert);
            Assert.Contains("Honda | City | ZZ01AB9999", Do("alert"));
            Do("row City", "type Number ZZ01AB8888", "tap Save");
            Assert.Equal("Message: Vehicle updated", Phone.Alert);
            Assert.Contains("Honda | City | ZZ01AB8888", Do("alert"));
            Assert.Equal(new object[] { "City", "Car", "Honda" },
                Rows("select vehiclename, vehicletype, company from membervehicle where memberid = 1 and vehicleno = 'ZZ01AB8888'").Single());
            Do("row City", "tap Delete");
            // Deleting a vehicle reports through its own alert wording, which differs from the
            // family page's.
            Assert.Equal("Title: Delete Success ... !", Phone.Alert);
            string screen = Do("alert");
            Assert.Contains("Maruti | Swift | ZZ01AB0001", screen);
            Assert.DoesNotContain("City", screen);
            Assert.Equal(0L, Scalar("select count(*) from membervehicle where vehiclename = 'City'"));
            // Deleting the remaining Swift leaves the list with no rows.
            Do("row Swift", "tap Delete");
            Assert.Contains("ListDetail: 0 rows", Do("alert"));
        }

        /// <summary>A save or delete the server fails is reported; the busy overlay goes and the form stays.</summary>
        [Fact]
        public void VehicleSaveOrDeleteTheServerFailsIsReported()
        {
            Start(1);
            Do("tap Vehicle Details", "row Swift");
            // Renaming the table makes the server's vehicle queries fail while the network stays
            // up, so this tests a server error rather than a lost connection.
            Rows("alter table membervehicle rename to membervehicle_gone");
            Do("type Number ZZ01AB7777", "tap Save");
            Assert.StartsWith("Error:", Phone.Alert);
            string screen = Do("alert");
            // (busy) is the overlay's screen text; its absence shows the overlay is removed after
            // the failure, while the edited number is kept.
            Assert.DoesNotContain("(busy)", screen);
            Assert.Contains("Entry Number: \"ZZ01AB7777\"", screen);
            // Delete on the same form fails the same way and also clears the overlay.
            Do("tap Delete");
            Assert.StartsWith("Error:", Phone.Alert);
            Assert.DoesNotContain("(busy)", Do("alert"));
        }

        [Fact]
        public void VehicleNeedsAFullNumberAndTheAddVehicleSwitch()
        {
            Start(2);
            Do("tap Vehicle Details");
            TapAdd();
            // ZZ01 is too short for a vehicle number: the save is refused without an alert, and
            // member 2 still has just one vehicle.
            Assert.Contains("Entry Number: \"ZZ01\"", Do("type Name Pulsar", "type Number ZZ01", "tap Save"));
            Assert.Null(Phone.Alert);
            Assert.Equal(1L, Scalar("select count(*) from membervehicle where memberid = 2"));
            Do("quit");
            // With the addvehicle switch off, the list and a row's details are still shown, but
            // there is no add icon and no Save button.
            Rows("update switches set enabled = 0 where name = 'addvehicle'");
            Start(2);
            string screen = Do("tap Vehicle Details", "row Activa");
            Assert.Contains("Honda | Activa | ZZ01AB0002", screen);
            Assert.DoesNotContain("icon_add.png", screen);
            Assert.DoesNotContain("BtnSave", screen);
        }

        // ---- 8. My profile ----

        [Fact]
        public void ProfileIsShownAndSaved()
        {
            Start(2);
            string screen = Do("tap My Profile");
            Assert.Contains("Entry MemberName: \"Kiran Rao\"", screen);
            Assert.Contains("MemberType: Owner", screen);
            Assert.Contains("Entry AlternateNo: \"9000000012\"", screen);
            // The country code is stored as the integer 44 and the number as text.
            Do("type WhatsAppCountry 44", "type WhatsAppNo 7000000002", "tap Save");
            Assert.Equal("Message: Profile saved", Phone.Alert);
            Assert.Equal(new object[] { "Kiran Rao", 44L, "7000000002" },
                Rows("select membername, whatsappcountry, whatsappno from membermst where memberid = 2").Single());
        }

        // ---- 9. Reviews ----

        [Fact]
        public void ReviewIsAddedListedAndEditedByItsMember()
        {
            Start(2);
            Do("tap Review");
            TapAdd();
            // Saving returns to the list, where each review shows flat, member, type and text.
            string screen = Do("pick picFor Suggestion", "type review More lights in the garden", "tap Save");
            Assert.Contains("A-102 | Kiran Rao | Suggestion | More lights in the garden", screen);
            // Editing replaces the single review row instead of adding a second one.
            screen = Do("row garden", "pick picFor Appreciation", "type review Thanks for the garden lights", "tap Save");
            Assert.Contains("Kiran Rao | Appreciation | Thanks for the garden lights", screen);
            Assert.Equal(new object[] { 2L, "Appreciation", "Thanks for the garden lights" },
                Rows("select memberid, review_type, review from review").Single());
        }

        [Fact]
        public void AReviewThatFailsToSaveIsToldAndKept()
        {
            Start(2);
            Do("tap Review");
            TapAdd();
            Do("pick picFor Suggestion", "type review More lights in the garden");
            // The network stops after the form is filled, so the kept editor text proves the form
            // survives the failed save.
            StopApi();
            Do("tap Save");
            Assert.StartsWith("Error: ", Phone.Alert);
            Assert.Contains("Editor review: \"More lights in the garden\"", Do("alert"));
        }

        [Fact]
        public void AnotherMembersReviewDoesNotOpenForEditing()
        {
            // A review written by member 1 is listed for member 2, but tapping it opens no editor.
            Rows("insert into review(memberid, review_date, review_type, review) values (1, '2025-06-01 00:00:00', 'Review', 'Clean stairs')");
            Start(2);
            Assert.Contains("Asha Verma | Review | Clean stairs", Do("tap Review"));
            Assert.DoesNotContain("Editor review", Do("row Clean stairs"));
        }

        // ---- 10. Blood group ----

        [Fact]
        public void BloodGroupSearchListsMatchesAndATapCallsThePerson()
        {
            Start(2);
            // The search matches o+ regardless of case and leaves out O-; results are numbered in
            // list order.
            string screen = Do("tap Blood Group", "type SearchinListView o+");
            Assert.Contains("0: A-101 | Asha Verma | O+", screen);
            Assert.Contains("1: B-203 | Farah Khan | O+", screen);
            Assert.DoesNotContain("O-", screen);
            Do("row Farah Khan");
            // Tapping a result dials that person's number instead of opening a page.
            Assert.Equal("[phone] open tel:9000000006", Phone.Opened.Single());
        }

        [Fact]
        public void BloodGroupSearchWaitsForTwoCharacters()
        {
            Start(2);
            // A single character yields an empty list.
            Assert.Contains("List ListDetail: 0 rows", Do("tap Blood Group", "type SearchinListView o"));
        }

        // ---- 11. Committee ----

        [Fact]
        public void CommitteeIsListedAndATapCallsTheMember()
        {
            Start(2);
            string screen = Do("tap Committee");
            // Three committee members are counted, and row 0 is the one with number 9000000005.
            Assert.Contains("RecordCount: Record(s) 3", screen);
            Assert.Contains("0: 9000000005", screen);
            Do("row 9000000004");
            Assert.Equal("[phone] open tel:9000000004", Phone.Opened.Single());
        }

        // ---- 12. About and sharing ----

        [Fact]
        public void AboutShowsTheVersionAndCallsTheHelpline()
        {
            Start(2);
            // The About page shows version 1.0, which is the version compared with the store's on
            // start.
            Assert.Contains("TxtVerison: Ver. : 1.0", Do("tap About"));
            Do("tap CallUS");
            Assert.Equal("[phone] open tel:5550100200", Phone.Opened.Single());
        }

        [Fact]
        public void ShareTileSharesTheAppLink()
        {
            Start(2);
            // The Share tile hands the society name, a message and the download link to the
            // phone's share action.
            Do("tap Share");
            Assert.Equal("[phone] share \"Maple Court Residency\" \"My Maple Court Apps Download Link\" https://m.maplecourt.example/apps", Phone.Opened.Single());
        }
    }
}
