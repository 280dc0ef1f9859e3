/*
 * Admin-side screens of the resident app are driven by text commands through the Phone class set
 * up in AppTest, and each test checks three results: the printed screen, the pending alert in
 * Phone.Alert, and the rows the server wrote to its SQLite file. Every test begins with Start,
 * which writes a props file holding a member id so the app opens already signed in as that member.
 * Do runs each command in order and joins the screens it prints, and Number and Scalar read the
 * database directly. StopApi and table renames via Rows make server calls fail, so the error paths
 * can be checked.
 */
using MyResident.Views;
using Xunit;

namespace MyResident.Tests
{
    /// <summary>
    /// Inheriting AppTest gives each test its own temporary database and server, started in the
    /// constructor and removed in Dispose; the assembly attribute there keeps these tests from
    /// running in parallel.
    /// </summary>
    public class AdminTests : AppTest
    {
        [Fact]   // job 20
        public void AdminManagesAFlatsMembersFromBlockMaster()
        {
            // Member 1 is the account these tests expect to see add buttons and edit actions,
            // which member 2 in APlainMemberOnlyViewsAFlatsMembers does not.
            Start(1);
            Do("menu Block Master", "row A-103");
            // TapAdd prints the current screen with an empty command and taps the last button
            // shown as icon_add.png, matching right to left, by the number printed beside it.
            TapAdd();
            Do("type MemberName Pooja Sharma", "type ContactNo 9000000020", "pick picMemberType Tenant", "tap Save");
            // The alert is checked before the "alert" command answers it; the screen printed after
            // that answer is what Contains then inspects.
            Assert.Equal("Information: Member added", Phone.Alert);
            Assert.Contains("Tenant | Pooja Sharma | Ph : 9000000020", Do("alert"));
            // The count must be exactly 1, so a save that wrote the row twice or with another type
            // fails here.
            Assert.Equal(1L, Number("select count(*) from membermst where blockid = 3 and membername = 'Pooja Sharma' and membertype = 'Tenant' and active = 1"));

            Assert.Contains("Pooja Sharma Rao", Do("action Pooja Edit", "type MemberName Pooja Sharma Rao", "tap Save", "alert"));
            Do("action Pooja Edit", "tap Delete");
            // The LIKE pattern covers both the first name and the renamed one, so zero shows the
            // delete removed the row rather than leaving either version.
            Assert.Equal(0L, Number("select count(*) from membermst where membername like 'Pooja%'"));

            Do("tap BtnClose", "action Neha Add in Committee", "type Description Treasurer", "tap BtnCommittee_Save");
            Assert.Equal(1L, Number("select count(*) from Committee where memberid = 3 and description = 'Treasurer'"));

            // Opening a member row as member 1 lands on DashBoardDetail; the same tap as member 2
            // opens BlockOwner.
            string home = Do("row Neha");
            Assert.IsType<DashBoardDetail>(Phone.Page);
            Assert.Contains("LoginAs: Neha Joshi", home);
        }

        [Fact]   // job 20: a name under 5 characters is refused
        public void AShortMemberNameIsNotSaved()
        {
            Start(1);
            Do("menu Block Master", "row A-103");
            TapAdd();
            // "Jane" has 4 characters, so the save is refused: the text stays in the entry, no
            // alert appears, and the flat's count stays at its seeded 2.
            string screen = Do("type MemberName Jane", "tap Save");
            Assert.Contains("Entry MemberName: \"Jane\"", screen);
            Assert.Null(Phone.Alert);
            Assert.Equal(2L, Number("select count(*) from membermst where blockid = 3"));
            // "Jane Doe" has 8 characters and so passes the same check.
            Do("type MemberName Jane Doe", "tap Save");
            Assert.Equal("Information: Member added", Phone.Alert);
        }

        [Fact]   // job 20: deleting a flat's last member empties its list; a failed save or delete is told
        public void LastMemberDeletedAndFailedChangesTold()
        {
            Start(1);
            // Deleting the only member of C-302 must leave the list printed as 0 rows rather than
            // showing a stale row.
            Assert.Contains("ListDetail: 0 rows", Do("menu Block Master", "row C-302", "action Gopal Edit", "tap Delete"));
            TapAdd();
            Do("type MemberName Pooja Sharma");
            // Stopping the server after the form is filled makes the save, the delete and the next
            // list load all fail as they would without a network.
            StopApi();
            Do("tap Save");
            Assert.StartsWith("Error: ", Phone.Alert);
            string screen = Do("alert");
            Assert.Contains("Entry MemberName: \"Pooja Sharma\"", screen);
            // The busy marker must be gone after the error, otherwise the form would stay locked
            // while still holding the typed name.
            Assert.DoesNotContain("(busy)", screen);
            Do("tap Delete");
            Assert.StartsWith("Error: ", Phone.Alert);
            Assert.DoesNotContain("(busy)", Do("alert"));
            Do("back", "row B-202");
            Assert.StartsWith("Error: ", Phone.Alert);
        }

        [Fact]   // job 20: only admin, treasurer and secretary may change members or open their dashboards
        public void APlainMemberOnlyViewsAFlatsMembers()
        {
            Start(2);
            string screen = Do("menu Block Master", "row A-103");
            Assert.Contains("Owner | Vikram Shah", screen);
            Assert.DoesNotContain("icon_add.png", screen);
            Assert.DoesNotContain("{Edit", screen);
            Do("row Neha");
            Assert.IsType<BlockOwner>(Phone.Page);
        }

        [Fact]   // job 31
        public void SearchPersonFindsByNameOrBlock()
        {
            Start(1);
            Assert.Contains("ListDetail: 0 rows", Do("menu Search Person"));
            Assert.Contains("0: A-103 | Vikram Shah", Do("type SearchinListView shah"));
            string block = Do("type SearchinListView b-202");
            Assert.Contains("ListDetail: 2 rows", block);
            Assert.Contains("Nita Patel", block);
            Assert.Contains("ListDetail: 0 rows", Do("type SearchinListView"));
        }

        [Fact]   // jobs 31, 33: a failed load is told; a search typed after it does not crash
        public void SearchAfterAFailedLoadDoesNotCrash()
        {
            Start(1);
            StopApi();
            Do("menu Search Person");
            Assert.StartsWith("Error: ", Phone.Alert);
            // A search typed after a failed load runs over a list that never loaded and must not
            // crash; "type 1 a" addresses the Voter List search entry by the number the phone
            // prints, as TapAdd does.
            Assert.DoesNotContain("crashed", Do("alert", "type SearchinListView a"));
            Do("menu Voter List");
            Assert.StartsWith("Error: ", Phone.Alert);
            Assert.DoesNotContain("crashed", Do("alert", "type 1 a"));
        }

        [Fact]   // job 32
        public void AdminAddsEditsAndDeletesANotice()
        {
            Start(1);
            Do("menu Notice Board");
            TapAdd();
            // Only the start date is given, and the list then shows an end date one day later:
            // 10-Mar-2020 gives 11-Mar-2020.
            Do("type onboard Water supply off on Sunday morning", "date startdate 2020-03-10", "tap Save");
            Assert.Equal("Information: Notice added", Phone.Alert);
            Assert.Contains("10-Mar-2020 | to 11-Mar-2020 | Water supply off on Sunday morning", Do("alert"));

            Do("row Water", "type onboard Water supply off on Sunday evening instead", "tap Save", "alert");
            // The start date is stored as a midnight timestamp, so the edited text is looked up by
            // that exact value.
            Assert.Equal("Water supply off on Sunday evening instead", Scalar("select onboard from noticeboard where noticedate = '2020-03-10 00:00:00'"));

            Do("row Water");
            Assert.DoesNotContain("Water", Do("tap Delete"));
            Assert.Equal(0L, Number("select count(*) from noticeboard"));
        }

        [Fact]   // job 32: a save the server fails is told, and the typed notice is kept
        public void NoticeSaveFailureKeepsTheForm()
        {
            Start(1);
            Do("menu Notice Board");
            // Renaming the table makes the server's own insert fail while the server keeps
            // running, which tests a different path from StopApi.
            Rows("alter table noticeboard rename to noticeboard_gone");
            TapAdd();
            Do("type onboard Water supply off on Sunday morning", "tap Save");
            Assert.StartsWith("Error:", Phone.Alert);
            Assert.Contains("onboard: \"Water supply off on Sunday morning\"", Do("alert"));
        }

        [Fact]   // job 32: a notice of 25 characters or fewer is refused; the end date cannot precede the start
        public void NoticeRules()
        {
            Start(1);
            Do("menu Notice Board");
            TapAdd();
            // Two rules are checked at once: "Lift closed today" has 17 characters, at most 25, so
            // nothing is saved; and an end date of 1 March, before the 10 March start, is reset to
            // the day after the start, 11-Mar-2020.
            string screen = Do("date startdate 2020-03-10", "date enddate 2020-03-01", "type onboard Lift closed today", "tap Save");
            Assert.Contains("Date enddate: 11-Mar-2020", screen);
            Assert.Null(Phone.Alert);
            Assert.Equal(0L, Number("select count(*) from noticeboard"));

            // The longer text passes, and the stored end date shows that the reset value was
            // saved, not the 1 March that was typed.
            Do("type onboard Lift closed today for its yearly service", "tap Save");
            Assert.Equal("2020-03-11 00:00:00", Scalar("select enddate from noticeboard"));
        }

        [Fact]   // job 33
        public void ElectionDeskSetsASerialNumberAndRecordsAVote()
        {
            Start(1);
            // The voter id is typed into search entry 1, and the last column shows serial 0 before
            // any serial is set.
            string found = Do("menu Voter List", "type 1 ZZA0000011");
            Assert.Contains("RecordCount: Record(s) 1", found);
            Assert.Contains("0: A-103 | Vikram Shah | ZZA0000011 | 0", found);

            Assert.Contains("A-103 | Vikram Shah | ZZA0000011 | 17", Do("row Vikram", "type VoterSrNo 17", "tap Save"));
            Assert.Equal(17L, Number("select votersrno from submember where voterid = 'ZZA0000011'"));

            Assert.Contains("lblVotingVoterSrNo: Sr. No. : 17", Do("row Vikram"));
            // Turning the switch on and saving writes one votingdata row with the serial 17 and
            // generateby 1, the signed-in member.
            Do("toggle sw_voting", "tap Save");
            Assert.Equal(1L, Number("select count(*) from votingdata v join submember s on s.subid = v.subid where s.voterid = 'ZZA0000011' and v.votersrno = 17 and v.generateby = 1"));
        }

        [Fact]   // job 33: the serial must be a number, a vote needs the switch, "Voter Info" is the admin's
        public void VoterListRules()
        {
            Start(9);
            string list = Do("menu Voter List");
            Assert.Contains("A-101 | Asha Verma | ZZA0000001", list);
            Assert.DoesNotContain("{Voter Info}", list);

            // Letters in the serial are refused: the entry keeps "abc" and the stored serial stays
            // 0.
            Assert.Contains("Entry VoterSrNo: \"abc\"", Do("row Asha", "type VoterSrNo abc", "tap Save"));
            Assert.Equal(0L, Number("select votersrno from submember where voterid = 'ZZA0000001'"));

            // The second save opens the row again and saves without turning the switch on, so the
            // serial is kept but no votingdata row is written.
            Do("type VoterSrNo 5", "tap Save", "row Asha", "tap Save");
            Assert.Equal(5L, Number("select votersrno from submember where voterid = 'ZZA0000001'"));
            Assert.Equal(0L, Number("select count(*) from votingdata"));
        }

        [Fact]   // job 34
        public void AdminGrantsAndChangesAMembersRights()
        {
            Start(1);
            Do("menu User Rights");
            TapAdd();
            Assert.Contains("0: A-102 | Kiran Rao", Do("type SearchinMemberMst kiran"));
            Assert.Contains("Picker picType: Member", Do("row ListDetail_MemberMst Kiran"));
            Do("pick picType Treasurer", "tap BtnSave");
            Assert.Equal("Title: Save Success ... !", Phone.Alert);
            Assert.Contains("A-102 | Kiran Rao | Treasurer", Do("alert"));
            // Picking Treasurer stores usertype 4, and Secretary then stores 8.
            Assert.Equal(4L, Number("select usertype from membermst where memberid = 2"));

            Assert.Contains("Picker picType: Treasurer", Do("row ListDetail Kiran"));
            Do("pick picType Secretary", "tap BtnSave", "alert");
            Assert.Equal(8L, Number("select usertype from membermst where memberid = 2"));
        }

        [Fact]   // job 34: no one edits their own rights
        public void UserRightsRules()
        {
            Start(5);
            string list = Do("menu User Rights");
            Assert.Contains("Sanjay Patel", list);
            // Signed in as member 5, the test opens that member's own row and expects no type
            // picker.
            Assert.DoesNotContain("picType", Do("row ListDetail Sanjay"));
        }

        [Fact]   // job 34: a failed save is shown, the form stays open and the page usable
        public void UserRightsSaveFailureIsShown()
        {
            Start(1);
            Do("menu User Rights", "row ListDetail Meera", "pick picType Secretary");
            // Two failures are tried in turn: first a missing table on a running server, then the
            // table is restored and the server is stopped.
            Rows("alter table membermst rename to membermst_gone");
            Do("tap BtnSave");
            Assert.StartsWith("Error: ", Phone.Alert);
            Do("alert");
            Rows("alter table membermst_gone rename to membermst");
            StopApi();
            string screen = Do("tap BtnSave");
            Assert.StartsWith("Error: ", Phone.Alert);
            screen = Do("alert");
            Assert.Contains("Picker picType: Secretary", screen);
            Assert.DoesNotContain("(busy)", screen);
            Assert.Equal(4L, Number("select usertype from membermst where memberid = 4"));
            Do("menu User Rights");
            Assert.StartsWith("Error: ", Phone.Alert);
        }

        /// <summary>
        /// The inserted mobilelogin row lets a member appear in Active Users; each test calls it
        /// before Start, so the row is there when the page first loads.
        /// </summary>
        string SignedIn(int member) =>
            $"insert into mobilelogin(memberid, devicetoken, devicename, lastlogin_dt) values ({member}, 'token-{member}', 'Pixel 7 Android 14 (1.0)', '2026-12-01 10:00:00')";

        [Fact]   // job 35
        public void AdminSeesSignedInDevicesAndChangesAType()
        {
            Rows(SignedIn(2));
            Start(1);
            string list = Do("menu Active Users");
            Assert.Contains("RowCounts: Record(s) 2", list);
            // The pattern ends at the separator, so the last-login column is not compared.
            Assert.Contains("A-102 | Kiran Rao | Pixel 7 Android 14 (1.0) | ", list);

            Assert.Contains("Picker picType: Member", Do("row Kiran"));
            Do("pick picType Hall Manager", "tap BtnSave");
            Assert.Equal("Title: Save Success ... !", Phone.Alert);
            Assert.Equal(3L, Number("select usertype from membermst where memberid = 2"));
        }

        [Fact]   // job 35: a failed save is shown, the form stays open and the page usable
        public void ActiveUsersSaveFailureIsShown()
        {
            Rows(SignedIn(2));
            Start(1);
            Do("menu Active Users", "row Kiran", "pick picType Hall Manager");
            Rows("alter table membermst rename to membermst_gone");
            Do("tap BtnSave");
            Assert.StartsWith("Error: ", Phone.Alert);
            Do("alert");
            Rows("alter table membermst_gone rename to membermst");
            StopApi();
            Do("tap BtnSave");
            Assert.StartsWith("Error: ", Phone.Alert);
            string screen = Do("alert");
            Assert.Contains("Picker picType: Hall Manager", screen);
            Assert.DoesNotContain("(busy)", screen);
            Assert.Equal(1L, Number("select usertype from membermst where memberid = 2"));
        }

        [Fact]   // job 35: the admin's own type is not offered; the picker opens on the member's type
        public void ActiveUsersRules()
        {
            Rows(SignedIn(4));
            Start(1);
            Assert.Contains("Asha Verma", Do("menu Active Users"));
            Assert.DoesNotContain("picType", Do("row Asha"));
            // Member 4 has usertype 4, so the picker opens on Treasurer.
            Assert.Contains("Picker picType: Treasurer", Do("row Meera"));
        }

        [Fact]   // job 36
        public void SummaryShowsTheSocietysFigures()
        {
            // The receipt is inserted before Start, so the summary reads it on first load; the
            // expected pending figure also depends on the other rows in the database.
            Rows("insert into maintreceipts(blockid, yearfromto, recno, recdate, amount) values (2, '2025-2026', 'R-1', '2025-05-01 00:00:00', 12000)");
            Start(1);
            string screen = Do("menu Summary");
            Assert.IsType<Summary>(Phone.Page);
            Assert.Contains("Pending maintenance | 84000", screen);
        }
    }
}
