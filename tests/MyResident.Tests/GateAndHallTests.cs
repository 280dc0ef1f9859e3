using System;
using System.Text.RegularExpressions;
using MyResident.Views;
using Xunit;

namespace MyResident.Tests
{
    /// <summary>Jobs 13-19: hall booking, complaints, phone book, WhatsApp, the gate (vehicle in/out, search
    /// vehicle) and block master.</summary>
    public class GateAndHallTests : AppTest
    {
        static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");

        string Book(int from, int to, string evt) =>
            Do("pick picEvents " + evt, "date picFrom " + Day(from), "date picTO " + Day(to), "toggle SW_Agree", "tap BtnSave");

        /// <summary>Job 13: a member blocks free dates, sees the booking after a pull, and deletes it.</summary>
        [Fact]
        public void MemberBlocksFreeDatesAndDeletesHisBooking()
        {
            Start(2);
            Do("menu Hall Booking");
            TapAdd();
            Book(10, 12, "Wedding Reception");
            Assert.Equal(": Hall Block Successfully", Phone.Alert);
            Do("alert");
            Assert.Equal($"2 Wedding Reception {Day(10)} {Day(12)}",
                Scalar("select memberid||' '||event||' '||substr(eventstart,1,10)||' '||substr(eventend,1,10) from hallbooking"));
            Assert.Contains("| 3 | Wedding Reception | Blocked", Do("refresh"));
            Do("row 0");
            Assert.Equal("Delete: Are You Sure ?", Phone.Alert);
            Assert.DoesNotContain("Wedding Reception", Do("alert Yes"));
            Assert.Equal(0L, Scalar("select count(*) from hallbooking"));
        }

        /// <summary>Job 13: the hall manager blocks for a member picked from the list, confirms it, views it
        /// and calls the member.</summary>
        [Fact]
        public void HallManagerBooksForAMemberConfirmsAndViewsIt()
        {
            Start(6);
            Do("menu Hall Booking");
            TapAdd();
            Do("type SearchMembers kiran", "row ListMemberMST 0");
            Book(20, 20, "Meeting");
            Do("alert");
            Assert.Contains("| 1 | Meeting | Blocked", Do("refresh"));
            Do("row 0");
            Assert.Contains("Kiran Rao", Phone.Alert);
            Assert.Contains("| Meeting | Confirm", Do("alert Yes"));
            Assert.Equal("2 6", Scalar("select memberid||' '||confirmby from hallbooking"));
            string screen = Do("row 0");
            Assert.Contains("ViewMemberName: Kiran Rao", screen);
            Assert.Contains("ViewConfirmBy: Farah Khan", screen);
            Do("tap ViewContactNo");
            Assert.Equal(new[] { "[phone] open tel:9000000002" }, Phone.Opened);
        }

        /// <summary>Save waits for the agreement; an overlapping range is refused; a booking the server fails is
        /// not reported as made; another member's booking offers a plain member nothing.</summary>
        [Fact]
        public void ClashRefusedAndOthersBookingsLeftAlone()
        {
            Rows("insert into hallbooking(memberid, event, eventstart, eventend, bookingdate, bookedby) values " +
                $"(2, 'Wedding Reception', '{Day(10)} 00:00:00', '{Day(12)} 00:00:00', datetime('now','localtime'), 2)");
            Start(2);
            Do("menu Hall Booking");
            TapAdd();
            Do("date picFrom " + Day(12));
            Assert.Contains("'BtnSave' is disabled", Do("tap BtnSave"));
            Do("toggle SW_Agree", "tap BtnSave");
            Assert.Equal("Error: Hall not Availble", Phone.Alert);
            Rows("create trigger no_booking before insert on hallbooking begin select raise(fail, 'hall closed'); end");
            Do("alert", "date picFrom " + Day(20), "tap BtnSave");
            Assert.StartsWith("Error:", Phone.Alert);
            Do("alert");
            Assert.Equal(1L, Scalar("select count(*) from hallbooking"));

            Do("quit");
            Start(3);
            Assert.Contains("| Wedding Reception | Blocked", Do("menu Hall Booking"));
            Do("row 0");
            Assert.Null(Phone.Alert);
        }

        /// <summary>A delete the server fails is told, and the booking stays listed.</summary>
        [Fact]
        public void HallBookingDeleteTheServerFailsIsTold()
        {
            Rows("insert into hallbooking(memberid, event, eventstart, eventend, bookingdate, bookedby) values " +
                $"(2, 'Meeting', '{Day(10)} 00:00:00', '{Day(10)} 00:00:00', datetime('now','localtime'), 2)");
            Start(2);
            Do("menu Hall Booking", "row 0");
            Rows("alter table hallbooking rename to hallbooking_gone");
            Do("alert Yes");
            Assert.StartsWith("Error: Response status code does not indicate success: 400", Phone.Alert);
            Assert.Contains("| Meeting | Blocked", Do("alert"));
            Assert.Equal(1L, Scalar("select count(*) from hallbooking_gone"));
        }

        /// <summary>Job 14: a member adds two complaints and deletes one; the admin resolves the other.</summary>
        [Fact]
        public void ComplaintAddedDeletedByOwnerResolvedByAdmin()
        {
            Start(2);
            Do("menu Complaint");
            TapAdd();
            Do("pick picFor Lift", "type ComplaintFor Lift stuck", "tap BtnSave");
            TapAdd();
            Assert.Contains("A-102 | ", Do("pick picFor Plumbing", "type ComplaintFor Leak", "tap BtnSave"));
            Do("row Leak");
            Assert.Equal("Delete: Are You Sure ?", Phone.Alert);
            Do("alert Yes");
            Assert.Equal("Lift|Lift stuck", Scalar("select group_concat(compfor||'|'||remarks) from complaint where memberid = 2"));

            Do("quit");
            Start(1);
            Do("menu Complaint", "row Lift stuck");
            Assert.Equal("Confirmation: Are You Sure you want to Resolved this ?", Phone.Alert);
            Assert.Contains("Lift stuck | Resolved ", Do("alert Yes"));
            Assert.Equal(1L, Scalar("select resolvedby from complaint"));
        }

        /// <summary>The admin's own complaint is offered for deletion, not resolution; a member gets nothing on
        /// another's complaint.</summary>
        [Fact]
        public void ComplaintRightsFollowOwnerAndAdmin()
        {
            Rows("insert into complaint(memberid, regdate, compfor, remarks) values (1, datetime('now','localtime'), 'Electrical', 'Gate light off')");
            Start(1);
            Do("menu Complaint", "row Gate light");
            Assert.StartsWith("Delete:", Phone.Alert);
            Do("alert No");

            Do("quit");
            Start(2);
            Assert.Contains("Gate light off", Do("menu Complaint"));
            Do("row Gate light");
            Assert.Null(Phone.Alert);
            Assert.Equal(1L, Scalar("select count(*) from complaint where resolvedon is null"));
        }

        /// <summary>Deleting the last complaint empties the list; a save the server fails is told and keeps the form.</summary>
        [Fact]
        public void ComplaintLastDeletedGoesAndFailedSaveKeepsTheForm()
        {
            Start(2);
            Do("menu Complaint");
            TapAdd();
            Do("pick picFor Lift", "type ComplaintFor Lift stuck", "tap BtnSave", "row Lift stuck");
            Assert.DoesNotContain("Lift stuck", Do("alert Yes"));

            Rows("alter table complaint rename to complaint_gone");
            TapAdd();
            Do("type ComplaintFor Leak", "tap BtnSave");
            Assert.StartsWith("Error:", Phone.Alert);
            Assert.Contains("ComplaintFor: \"Leak\"", Do("alert"));
        }

        /// <summary>Job 15: search, a direct call, and the choice of numbers for a member with an alternate.</summary>
        [Fact]
        public void PhoneBookSearchesAndCalls()
        {
            Start(2);
            Do("menu Phone Book");
            string screen = Do("type SearchinListView a-10");
            Assert.Contains("Record(s) 4", screen);
            Assert.DoesNotContain("B-201", screen);
            Do("row Asha Verma");
            screen = Do("row Kiran Rao");
            Assert.Contains("lblMobileNo: 9000000002", screen);
            Assert.Contains("lblalternateno: 9000000012", screen);
            Do("tap lblalternateno");
            Assert.Equal(new[] { "[phone] open tel:9000000001", "[phone] open tel:9000000012" }, Phone.Opened);
        }

        /// <summary>Job 16: only active members with a WhatsApp number; search; the wa.me link opened.</summary>
        [Fact]
        public void WhatsAppSearchOpensTheLink()
        {
            Start(2);
            string screen = Do("menu WhatsApp Msg");
            Assert.Contains("Record(s) 6", screen);
            Assert.DoesNotContain("Neha Joshi", screen);
            screen = Do("type SearchinListView b-202");
            Assert.Contains("Record(s) 1", screen);
            Assert.DoesNotContain("Ravi Menon", screen);
            Do("row Sanjay Patel");
            Assert.Equal(new[] { "[phone] open https://wa.me/919000000005" }, Phone.Opened);
        }

        /// <summary>A WhatsApp list that fails to load is told, and a search on the empty page leaves it running.</summary>
        [Fact]
        public void WhatsAppLoadFailureToldAndSearchSafe()
        {
            Start(2);
            StopApi();
            Do("menu WhatsApp Msg");
            Assert.StartsWith("Error:", Phone.Alert);
            Assert.DoesNotContain("crashed", Do("alert", "type SearchinListView b-202"));
        }

        /// <summary>Job 17: the gate lists a member's vehicles, adds one, marks it OUT with persons and reason,
        /// then IN.</summary>
        [Fact]
        public void GateAddsAVehicleAndMarksItOutThenIn()
        {
            Start(8);
            Do("menu Vehicle In/Out", "type SearchinListView0 asha");
            Assert.Contains("Swift | ZZ01AB0001", Do("row Asha Verma"));
            string screen = Do("tap ActionAddButton", "type Name honda city", "type Number zz01ab0009",
                "pick picType Car", "pick picCompany Honda", "tap Save");
            Assert.Contains("Honda City | ZZ01AB0009 | Car | Honda | IN", screen);
            Assert.Equal(1L, Scalar("select memberid from membervehicle where vehicleno = 'ZZ01AB0009' and vehiclename = 'Honda City'"));

            Do("row ListMemberVehicle ZZ01AB0009");
            Assert.IsType<TripEntry>(Phone.Page);
            Do("type person 3", "pick reason Market", "tap BtnSave");
            Assert.IsType<VehicleInfo>(Phone.Page);
            string Track() => (string)Scalar("select tracktype||' '||persons||' '||move_reason from membervehicle where vehicleno = 'ZZ01AB0009'");
            Assert.Equal("OUT 3 Market", Track());

            Do("row Asha Verma", "row ListMemberVehicle ZZ01AB0009");
            Assert.Equal("Question?: ZZ01AB0009 move to INSIDE", Phone.Alert);
            Do("alert Yes");
            Assert.StartsWith("IN ", Track());
            Assert.Equal(2L, Scalar("select count(*) from vehicletrips"));
        }

        /// <summary>A too-short vehicle name and number are refused; a vehicle without a type is not saved and
        /// the form is kept; so is a trip of 0 persons.</summary>
        [Fact]
        public void GateRefusesIncompleteVehicleAndNoPersons()
        {
            Start(8);
            Do("menu Vehicle In/Out", "row Asha Verma");
            string screen = Do("tap ActionAddButton", "type Name ci", "type Number zz01", "pick picType Car", "pick picCompany Honda", "tap Save");
            Assert.Contains("Entry Number: \"ZZ01\"", screen);
            Assert.Equal(3L, Scalar("select count(*) from membervehicle"));

            Do("menu Vehicle In/Out", "row Asha Verma", "tap ActionAddButton", "type Name honda city", "type Number zz01ab0009", "tap Save");
            Assert.StartsWith("Error:", Phone.Alert);
            Assert.Contains("Entry Name: \"Honda City\"", Do("alert"));
            Assert.Equal(3L, Scalar("select count(*) from membervehicle"));

            Do("menu Vehicle In/Out", "row Asha Verma", "row ListMemberVehicle ZZ01AB0001", "type person 0", "pick reason Office", "tap BtnSave");
            Assert.Equal("Error: No of Person Required...", Phone.Alert);
            Do("alert");
            Assert.Equal("IN", Scalar("select tracktype from membervehicle where vehicleno = 'ZZ01AB0001'"));
        }

        /// <summary>A trip the server fails to save is reported: the OUT form stays for another try, and an IN is
        /// not taken as done.</summary>
        [Fact]
        public void GateReportsATripTheServerFailedToSave()
        {
            Rows("update membervehicle set tracktype = 'OUT' where vehicleno = 'ZZ01AB0002'");
            Start(8);
            Do("menu Vehicle In/Out", "row Asha Verma", "row ListMemberVehicle ZZ01AB0001", "type person 2", "pick reason Market");
            Rows("alter table membervehicle rename to membervehicle_gone");
            Do("tap BtnSave");
            Assert.StartsWith("Error:", Phone.Alert);
            Do("alert");
            Assert.IsType<TripEntry>(Phone.Page);

            Rows("alter table membervehicle_gone rename to membervehicle");
            Do("tap BtnClose", "row Kiran Rao", "row ListMemberVehicle ZZ01AB0002");
            Rows("alter table membervehicle rename to membervehicle_gone");
            Do("alert Yes");
            Assert.StartsWith("Error:", Phone.Alert);
        }

        /// <summary>With the network gone, either gate page says so, and a search there finds nothing and does not crash.</summary>
        [Fact]
        public void GateSearchesDoNotCrashWhenTheLoadFailed()
        {
            Start(8);
            StopApi();
            Do("menu Vehicle In/Out");
            Assert.StartsWith("Error: ", Phone.Alert);
            Assert.DoesNotContain("crashed", Do("alert", "alert", "type SearchinListView0 asha"));
            Do("menu Search Vehicle", "alert", "alert");
            Assert.DoesNotContain("crashed", Do("type SearchinListView zz01"));
        }

        /// <summary>A plain member sees the vehicles but can neither add one nor move one, on either gate page.</summary>
        [Fact]
        public void MemberCannotAddOrMoveVehicles()
        {
            Start(2);
            string screen = Do("menu Vehicle In/Out", "row Asha Verma");
            Assert.Contains("ZZ01AB0001", screen);
            Assert.DoesNotContain("ActionAddButton", screen);
            Do("row ListMemberVehicle 0");
            Assert.IsType<VehicleInfo>(Phone.Page);
            Do("menu Search Vehicle", "type SearchinListView zz01", "row 0");
            Assert.IsType<Search_Vehicle>(Phone.Page);
        }

        /// <summary>Job 18: a search of 3+ characters, grouped by member, into the trip entry; then found as OUT.</summary>
        [Fact]
        public void SearchVehicleGroupsByMemberIntoTripEntry()
        {
            Start(8);
            Do("menu Search Vehicle");
            Assert.Contains("Record(s) 0", Do("type SearchinListView zz"));
            string screen = Do("type SearchinListView zz01");
            Assert.Contains("Record(s) 3", screen);
            Assert.Contains("-- A-102 | Kiran Rao | Trips 0\n    1: ZZ01AB0002 | Activa", screen.Replace("\r", ""));
            Assert.Equal(3, Regex.Matches(screen, @"\n    -- ").Count);

            Assert.Contains("lblVehicleNo: ZZ01AB0002", Do("type SearchinListView kiran", "row 0"));
            Do("type person 2", "pick reason School", "tap BtnSave");
            Assert.Equal("OUT 2 School", Scalar("select tracktype||' '||persons||' '||move_reason from membervehicle where vehicleno = 'ZZ01AB0002'"));
            screen = Do("type SearchinListView out");
            Assert.Contains("Record(s) 1", screen);
            Assert.Contains("ZZ01AB0002 | Activa | Scooter | Honda | OUT", screen);
        }

        /// <summary>Job 19: the admin searches flats and edits a flat's owner names.</summary>
        [Fact]
        public void BlockMasterSearchesAndEditsOwnerNames()
        {
            Rows("update flats set blockno = 'Shop 1' where blockid = 8");
            Start(1);
            Do("menu Block Master");
            Assert.Contains("0: Shop 1 | Gopal Das", Do("type SearchinListView shop"));
            Assert.Contains("ListDetail: 3 rows", Do("type SearchinListView b-20"));
            Assert.Contains("EditSecondName: \"Nita Patel\"", Do("action 1 Edit"));
            Do("type EditFirstName Sanjay K Patel", "type EditSecondName Nita K Patel", "tap BtnOwner_Save");
            Assert.Equal("Message: Owner names saved", Phone.Alert);
            Assert.Contains("B-202 | Sanjay K Patel", Do("alert"));
            Assert.Equal("Sanjay K Patel|Nita K Patel", Scalar("select firstname||'|'||secondname from flats where blockid = 5"));
        }

        /// <summary>A list that failed to load says so, and a search typed after it does not crash the app.</summary>
        [Fact]
        public void SearchAfterAFailedLoadDoesNotCrash()
        {
            Start(1);
            StopApi();
            foreach (var page in new[] { "Phone Book", "Block Master" })
            {
                Do("menu " + page);
                Assert.StartsWith("Error: ", Phone.Alert);
                Assert.DoesNotContain("crashed", Do("alert", "type SearchinListView a"));
            }
        }

        /// <summary>Owner names are edited only by the admin or the secretary: gate security gets no Edit.</summary>
        [Fact]
        public void BlockMasterHidesEditFromOtherUserTypes()
        {
            Start(8);
            string screen = Do("menu Block Master");
            Assert.Contains("B-202 | Sanjay Patel", screen);
            Assert.DoesNotContain("{Edit}", screen);
            Assert.Contains("has no action 'Edit'", Do("action 4 Edit"));
        }
    }
}
