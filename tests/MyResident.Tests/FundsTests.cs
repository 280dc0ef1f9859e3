/*
 * Tests drive the maintenance, tenant and festival fund screens through the shared AppTest steps,
 * each one seeding rows, starting as a numbered user, walking pages by row, type and tap steps,
 * and then checking the returned screen text, the alert and the database. Save tests check both
 * the list figure and the stored row, and edits are checked to update rather than insert by
 * counting rows. Failure tests rename a table to force a server error, or stop the API to lose the
 * network, then check that the alert appears, the typed form survives and a later search does not
 * crash.
 */
using System.Text.RegularExpressions;
using MyResident.Views;
using Xunit;

namespace MyResident.Tests
{
    /// <summary>Maintenance and tenant funds, festival income and expenses (jobs 21-30).</summary>
    public class FundsTests : AppTest
    {
        /// <summary>
        /// The yearfromto written by the seeded receipts and expected by the pending-list titles
        /// and by the database checks.
        /// </summary>
        const string Period = "2025-2026";

        /// <summary>
        /// Opens the Maintenance Funds menu and picks a section by its row title, returning the
        /// screen text from the last step.
        /// </summary>
        string Maintenance(string section) => Do("menu Maintenance Funds", "row " + section);
        /// <summary>
        /// Same walk for the festival menu, where each event's receipts and expenses are separate
        /// rows.
        /// </summary>
        string Festival(string page) => Do("menu Festival Income/Exp.", "row " + page);
        /// <summary>A festival receipt for the Ganesh Utsav collection (fundfor 2), as the database keeps it.</summary>
        static string Receipt(int member, int amount, int persons, string from = "") =>
            $"insert into eventreceipts(fundfor, memberid, amount, recno, persons, recdby, recdfrom, recdate, recddate) values (2, {member}, {amount}, (select count(*) + 1 from eventreceipts), {persons}, 1, '{from}', datetime('now','localtime'), datetime('now','localtime'));";
        /// <summary>
        /// Two 12000 receipts for the period: R-1 on blockid 2, which the later searches show as
        /// Kiran Rao's flat, and R-2 on blockid 1.
        /// </summary>
        const string MaintenanceReceipts = "insert into maintreceipts(blockid, yearfromto, recno, recdate, amount, recdby) values (2, '2025-2026', 'R-1', '2025-05-01 00:00:00', 12000, 1), (1, '2025-2026', 'R-2', '2025-05-02 00:00:00', 12000, 1)";

        /// <summary>
        /// Walks every section from the selector and checks the page type each one opens, going
        /// back between them so each row is picked from the selector again.
        /// </summary>
        [Fact]
        public void MaintenanceFundsOpenEachSectionOfThePeriod()
        {
            Rows(MaintenanceReceipts);
            Start(1);
            string screen = Do("menu Maintenance Funds");
            Assert.IsType<MaintenanceSelector>(Phone.Page);
            Assert.Contains("Pending Maintenance " + Period + " | 72000", screen);
            Do("row Maintenance Receipts");
            Assert.IsType<MaintenanceReceipt>(Phone.Page);
            Do("back", "row Pending Maintenance");
            Assert.IsType<List_PendingMaintenance>(Phone.Page);
            Do("back", "row Tenant Receipts");
            Assert.IsType<List_TenantReceipt>(Phone.Page);
            Assert.Contains("== Pending Tenant Charges " + Period, Do("back", "row Pending Tenant Charges"));
            Assert.IsType<List_PendingTenantCharges>(Phone.Page);
        }

        [Fact]
        public void PendingMaintenanceReceiptLowersTheFlatsPendingAmount()
        {
            // User 4 is the one whose saves are expected to show up as recdby 4 in the check
            // below.
            Start(4);
            Maintenance("Pending Maintenance");
            Assert.Contains("( A-102 ) : Kiran Rao", Do("row A-102"));
            // A 5000 receipt against A-102 must bring the row's pending figure down to the 7000
            // asserted next.
            string screen = Do("type TxtRecNo R-7", "type TxtAmount 5000", "type TxtBankName HDFC", "tap Save");
            Assert.Equal("Information...: Receipt added", Phone.Alert);
            Assert.Contains("A-102 | Kiran Rao | 7000", screen);
            // Blockid 2 is the A-102 row, and recdby 4 ties the row to the signed-in user, so the
            // one query checks every typed field and the saver.
            Assert.Equal(5000, Number($"select amount from maintreceipts where blockid = 2 and yearfromto = '{Period}' and recno = 'R-7' and bankname = 'HDFC' and recdby = 4"));
        }

        [Fact]
        public void MaintenanceReceiptsAreSearchedAndEdited()
        {
            Rows(MaintenanceReceipts);
            Start(1);
            // The count comes from the two seeded receipts; searching "kiran" must then leave only
            // the blockid 2 receipt, R-1.
            Assert.Contains("Count : 2", Maintenance("Maintenance Receipts"));
            string screen = Do("type SearchinListView kiran");
            Assert.Contains("Count 1", screen);
            Assert.DoesNotContain("Asha Verma", screen);
            Assert.Contains("Entry TxtRecNo: \"R-1\"", Do("row 0"));
            Do("type TxtAmount 6000", "pick PicRecType CH", "type TxtBankName SBI", "tap Save");
            Assert.Equal("Information...: Receipt updated", Phone.Alert);
            // Still two rows, so Save updated R-1 in place instead of adding a third receipt.
            Assert.Equal(2L, Scalar("select count(*) from maintreceipts"));
            // The amount is cast to int so the check does not depend on how the stored number is
            // formatted.
            Assert.Equal("6000|CH|SBI", Scalar("select cast(amount as int) || '|' || rectype || '|' || bankname from maintreceipts where blockid = 2 and recno = 'R-1'"));
        }

        [Fact]
        public void MaintenanceReceiptWithShortAmountOrNoReceiptNoIsRefused()
        {
            Start(4);
            Maintenance("Pending Maintenance");
            // The first save uses an amount of 50 and the second clears the receipt number; both
            // must fail without any alert.
            Do("row A-101", "type TxtRecNo R-1", "type TxtAmount 50", "tap Save");
            string screen = Do("type TxtAmount 500", "type TxtRecNo", "tap Save");
            Assert.Contains("lblMemberName: ( A-101 )", screen);
            Assert.Null(Phone.Alert);
            // Neither attempt may write a row, and the form for A-101 must still be on screen.
            Assert.Equal(0L, Scalar("select count(*) from maintreceipts"));
        }

        [Fact]
        public void OnlyAdminAndTreasurerOpenAReceiptOnTheMaintenancePages()
        {
            // User 2 can open the pending lists, but tapping a row must not open the receipt form.
            Start(2);
            Assert.Contains("A-101 | Asha Verma", Maintenance("Pending Maintenance"));
            Assert.DoesNotContain("TxtRecNo", Do("row A-101"));
            Assert.Contains("A-103 | Neha Joshi", Do("back", "row Pending Tenant Charges"));
            Assert.DoesNotContain("TxtRecNo", Do("row Neha"));
        }

        [Fact]
        public void PendingTenantChargeTakesAReceipt()
        {
            Start(4);
            Maintenance("Pending Tenant Charges");
            // The form opens with the 3000 pending charge already filled in, so the 1000 receipt
            // below leaves 2000.
            Assert.Contains("Entry TxtAmount: \"3000\"", Do("row Neha Joshi"));
            string screen = Do("type TxtRecNo T-1", "type TxtAmount 1000", "tap Save");
            Assert.Equal("Message: Tenant receipt added", Phone.Alert);
            Assert.Contains("A-103 | Neha Joshi | 2000", screen);
            // A tenant receipt is stored against a charge row, so the join through charge_id finds
            // member 3's charge for the period.
            Assert.Equal(1000, Number($"select r.amount from tenantreceipts r join tenantcharges c on c.id = r.charge_id where c.memberid = 3 and c.yearfromto = '{Period}' and r.recno = 'T-1'"));
        }

        [Fact]
        public void TenantReceiptsAreListedAndEdited()
        {
            // Adds a 1000 receipt to each tenant charge of member 3, which makes Neha Joshi's row
            // the only listed receipt.
            Rows("insert into tenantreceipts(charge_id, recdate, recno, amount, recdby) select id, '2025-06-01 00:00:00', 'T-1', 1000, 1 from tenantcharges where memberid = 3");
            Start(1);
            Assert.Contains("A-103 | Neha Joshi | 01-Jun-2025 | 1000", Maintenance("Tenant Receipts"));
            Assert.Contains("( A-103 ) : Neha Joshi", Do("row 0"));
            Do("type TxtAmount 1500", "pick PicRecType CH", "tap Save");
            Assert.Equal("Message: Tenant receipt updated", Phone.Alert);
            // Dismissing the alert shows the refreshed list with the new amount.
            Assert.Contains("| 1500", Do("alert"));
            // One row with 1500 and CH proves the edit replaced the receipt rather than adding
            // one.
            Assert.Equal("1|1500|CH", Scalar("select count(*) || '|' || cast(max(amount) as int) || '|' || max(rectype) from tenantreceipts"));
        }

        [Fact]
        public void PayingTheLastPendingDueEmptiesTheList()
        {
            // Pays 12000 for every flat with blockid above 1, so only A-101 is still pending when
            // the list opens.
            Rows("insert into maintreceipts(blockid, yearfromto, recno, recdate, amount, recdby) select blockid, '2025-2026', 'X', '2025-05-01 00:00:00', 12000, 1 from flats where blockid > 1");
            Start(4);
            Maintenance("Pending Maintenance");
            // Only a receipt number is typed, so the amount already filled in on the form is the
            // one saved, and paying it must clear A-101.
            Do("row A-101", "type TxtRecNo R-1", "tap Save");
            string screen = Do("alert");
            // With the last due paid, the list must show a count of 0 and drop A-101's row.
            Assert.Contains("Count : 0", screen);
            Assert.DoesNotContain("A-101 |", screen);
            Do("back", "row Pending Tenant Charges", "row Neha", "type TxtRecNo T-1", "tap Save");
            screen = Do("alert");
            Assert.Contains("Count : 0", screen);
            Assert.DoesNotContain("Neha Joshi |", screen);
        }

        [Fact]
        public void MaintenancePagesTellAFailedSaveOrLoadAndKeepTheTypedReceipt()
        {
            Rows(MaintenanceReceipts);
            Start(4);
            Maintenance("Maintenance Receipts");
            // Renaming the table after the list has loaded makes the server's save query fail,
            // which the client sees as status 500.
            Rows("alter table maintreceipts rename to maintreceipts_gone");
            Do("row 0", "type TxtAmount 6000", "tap Save");
            // The failed update must be reported and the typed 6000 must still be in the form.
            Assert.StartsWith("Error: Response status code does not indicate success: 500", Phone.Alert);
            Assert.Contains("Entry TxtAmount: \"6000\"", Do("alert"));
            Do("back", "row Pending Maintenance", "row A-103", "type TxtRecNo R-3");
            // The API is stopped after typing, so only the save loses the network.
            StopApi();
            Do("tap Save");
            Assert.StartsWith("Error: ", Phone.Alert);
            string screen = Do("alert");
            Assert.Contains("Entry TxtRecNo: \"R-3\"", screen);
            // After the failed save the page must not be left marked busy.
            Assert.DoesNotContain("(busy)", screen);
            // Reopening the pending list with no API gives a load error, and both typing a filter
            // and clearing it must leave the app running.
            Do("back", "alert", "row Pending Maintenance");
            Assert.StartsWith("Error: ", Phone.Alert);
            // Typing a filter and then clearing it both run against the list that failed to load.
            Assert.DoesNotContain("crashed", Do("alert", "type SearchinListView a", "type SearchinListView"));
            Do("back", "alert", "row Maintenance Receipts", "alert");
            Assert.DoesNotContain("crashed", Do("type SearchinListView a"));
        }

        [Fact]
        public void TenantPagesTellAFailedSaveOrLoadAndKeepTheTypedReceipt()
        {
            Rows("insert into tenantreceipts(charge_id, recdate, recno, amount, recdby) select id, '2025-06-01 00:00:00', 'T-1', 1000, 1 from tenantcharges where memberid = 3");
            Start(4);
            Maintenance("Tenant Receipts");
            // The same forced failure on tenant receipts, checked through the tenant edit and
            // pending forms.
            Rows("alter table tenantreceipts rename to tenantreceipts_gone");
            Do("row 0", "type TxtAmount 1500", "tap Save");
            Assert.StartsWith("Error: Response status code does not indicate success: 500", Phone.Alert);
            string screen = Do("alert");
            Assert.Contains("Entry TxtAmount: \"1500\"", screen);
            Assert.DoesNotContain("(busy)", screen);
            Do("back", "row Pending Tenant Charges", "row Neha", "type TxtRecNo T-2");
            StopApi();
            Do("tap Save");
            Assert.StartsWith("Error: ", Phone.Alert);
            screen = Do("alert");
            Assert.Contains("Entry TxtRecNo: \"T-2\"", screen);
            Assert.DoesNotContain("(busy)", screen);
            Do("back", "alert", "row Pending Tenant Charges");
            Assert.StartsWith("Error: ", Phone.Alert);
            // Searching the pending tenant list after its load failed must not crash.
            Assert.DoesNotContain("crashed", Do("alert", "type SearchinListView n"));
            Do("back", "alert", "row Tenant Receipts");
            Assert.StartsWith("Error: ", Phone.Alert);
            Assert.DoesNotContain("crashed", Do("alert", "type SearchinListView n"));
        }

        [Fact]
        public void FestivalEventsShowTheirNetAmountsAndOpenTheirPages()
        {
            // Receipt ends with a semicolon, so the expense insert can follow it; fundfor 12 is
            // the fund the Ganesh Expenses page writes, as its own test checks.
            Rows(Receipt(0, 500, 0, "Guest") + "insert into eventexpenses(fundfor, expdate, payto, amount) values (12, '2026-09-01 00:00:00', 'FLORIST', 200)");
            Start(1);
            Festival("Ganesh Utsav");
            Assert.IsType<EventFundCollection>(Phone.Page);
            Do("back", "row Ganesh Expenses");
            Assert.IsType<Events_Expenses>(Phone.Page);
            string screen = Do("back");
            Assert.IsType<DharmikEventSelector>(Phone.Page);
            // Balance on hand is receipts minus expenses, 500 - 200 = 300, and the last column
            // repeats the 500 collected.
            Assert.Contains("Ganesh Utsav | Balance 300 on Hand | 500", screen);
        }

        [Fact]
        public void FestivalCollectionAddsEditsAndDeletesMemberAndOthersReceipts()
        {
            Start(1);
            Festival("Ganesh Utsav");
            TapAdd();
            Assert.Contains("( A-102 ) : Kiran Rao", Do("row ListDetail0 Kiran"));
            // A member receipt numbered 5 for 501, after which the list holds one record with
            // total 501.00.
            string screen = Do("type txtRecNo 5", "type Amount 501", "tap BtnSave", "alert");
            Assert.Contains("Record(s) 1", screen);
            Assert.Contains("Total : 501.00", screen);
            TapAdd();
            // The Others form uses the fields ending in 3 and a free-text payer instead of a
            // picked member.
            Do("tap Others", "type txtRecdFrom Guest", "type Amount3 250", "tap BtnSave3");
            Assert.Equal("Message: Receipt added", Phone.Alert);
            screen = Do("alert");
            Assert.Contains("Guest | Guest | 6 | 250", screen);
            // The total adds both receipts: 501 + 250 = 751.00.
            Assert.Contains("Total : 751.00", screen);
            // After the second save the member list used for adding must be gone from the screen.
            Assert.DoesNotContain("ListDetail0", screen);

            // Editing keeps receipt number 5 and changes only the amount to 601.
            Assert.Contains("A-102 | Kiran Rao | 5 | 601", Do("row ListDetail Kiran", "type Amount 601", "tap BtnSave", "alert"));
            screen = Do("row ListDetail Guest", "type Amount3 300", "tap BtnSave3", "alert");
            Assert.Contains("Record(s) 2", screen);
            // 601 + 300 = 901.00 over the same two records.
            Assert.Contains("Total : 901.00", screen);
            // The member receipt is stored with memberid 2 and an empty payer, and the guest
            // receipt with memberid 0 and the typed name.
            Assert.Equal("2:601:,0:300:Guest", Scalar("select group_concat(memberid || ':' || cast(amount as int) || ':' || recdfrom) from eventreceipts where fundfor = 2"));

            // The member form deletes through BtnDelete and the Others form through Delete; each
            // removal lowers the total, and the second one empties the list.
            Do("row ListDetail Kiran", "tap BtnDelete");
            Assert.Equal("Message: Receipt deleted", Phone.Alert);
            Assert.Contains("Total : 300.00", Do("alert"));
            Do("row ListDetail Guest", "tap Delete");
            Assert.Contains("Record(s) 0", Do("alert"));
            Assert.Equal(0L, Scalar("select count(*) from eventreceipts"));
        }

        [Fact]
        public void FestivalReceiptWithoutAmountOrPayerIsRefused()
        {
            Start(1);
            Festival("Ganesh Utsav");
            TapAdd();
            // A member is picked but no amount is typed.
            Do("row ListDetail0 Kiran", "tap BtnSave");
            Assert.Equal("Error: Wrong Amount", Phone.Alert);
            Do("alert", "tap Close");
            TapAdd();
            // An amount with no payer is refused with the same Wrong Amount message.
            Do("tap Others", "type Amount3 100", "tap BtnSave3");
            Assert.Equal("Error: Wrong Amount", Phone.Alert);
            Assert.Equal(0L, Scalar("select count(*) from eventreceipts"));
        }

        [Fact]
        public void FestivalExpensesAreAddedEditedAndDeletedWithTheirTotal()
        {
            Start(1);
            Festival("Ganesh Expenses");
            TapAdd();
            // A payee without an amount is refused before the full expense is filled in.
            Do("type txtPayTo Decorators", "tap BtnSave");
            Assert.Equal("Error: Wrong Amount", Phone.Alert);
            Do("alert", "date picExpDate 2026-09-01", "type txtRemarks Pandal", "type Amount 4000", "tap BtnSave");
            Assert.Equal("Response: Expense added", Phone.Alert);
            string screen = Do("alert");
            TapAdd();
            // The two screens are joined so that both saved expenses are checked in one place:
            // 4000 + 1500 = 5500.00, with the payee shown in upper case.
            screen += Do("type txtPayTo Sweets", "date picExpDate 2026-09-05", "type Amount 1500", "tap BtnSave", "alert");
            Assert.Contains("01-Sep-2026 | DECORATORS | Pandal | 4000", screen);
            Assert.Contains("Total : 5500.00", screen);
            // The search field here is named 1; "decor" must keep Decorators and hide Sweets.
            screen = Do("type 1 decor");
            Assert.Contains("DECORATORS", screen);
            Assert.DoesNotContain("SWEETS", screen);
            // Clearing the filter brings both rows back before Decorators is edited to 1700.
            Do("type 1", "row Decorators", "type Amount 1700", "tap BtnSave");
            Assert.Equal("Response: Expense updated", Phone.Alert);
            screen = Do("alert", "row Sweets", "tap BtnDelete");
            Assert.Contains("Record(s) 1", screen);
            // Deleting Sweets leaves one record, so the total is the edited 1700.
            Assert.Contains("Total : 1700.00", screen);
            // The database keeps the upper-case payee, fund 12 and only the date part of the
            // picked expense date.
            Assert.Equal("12|DECORATORS|1700|2026-09-01", Scalar("select group_concat(fundfor || '|' || payto || '|' || cast(amount as int) || '|' || substr(expdate, 1, 10)) from eventexpenses"));
        }

        /// <summary>With the network gone, the receipts and expenses pages say their lists failed, and a search there
        /// does not crash.</summary>
        [Fact]
        public void FestivalPagesReportALostNetworkAndStillSearch()
        {
            // The API is stopped after the menu has loaded, so only the event pages lose the
            // network.
            Start(1);
            Do("menu Festival Income/Exp.");
            StopApi();
            // Opening the receipts page raises two error alerts, which is why the next step
            // dismisses two.
            Assert.Equal(2, Regex.Matches(Do("row Ganesh Utsav"), "alert \"Error\"").Count);
            Assert.DoesNotContain("crashed", Do("alert", "alert", "type SearchinListView kir"));
            Assert.Contains("alert \"Error\"", Do("back", "alert", "row Ganesh Expenses"));
            // Searching the expenses list, through its field named 1, must survive the failed
            // load.
            Assert.DoesNotContain("crashed", Do("alert", "type 1 sw"));
        }

        [Fact]
        public void FestivalEditingFollowsTheEventsPermittedUserType()
        {
            // User 7 is given usertype 6 so that the events' own permission decides what that user
            // sees.
            Rows("update membermst set usertype = 6 where memberid = 7");
            Start(7);
            Assert.Contains("btnSummary", Festival("Ganesh Utsav"));
            Assert.Contains("== Ganesh Expenses", Do("back", "row Ganesh Expenses"));
            // The expenses page shows no add icon to user 7 even with the summary allowed.
            Assert.DoesNotContain("icon_add.png", Do(""));
            Do("quit");
            // User 2 gets the receipts list but neither the summary button nor the add icon.
            Start(2);
            Assert.Contains("== Ganesh Utsav", Festival("Ganesh Utsav"));
            Assert.DoesNotContain("btnSummary", Do(""));
            Assert.DoesNotContain("icon_add.png", Do(""));
        }

        [Fact]
        public void FestivalSummaryCountsReceiptsAndPendingListsMembersWithout()
        {
            // A 501 receipt for member 2 with 2 persons and a 250 guest receipt.
            Rows(Receipt(2, 501, 2) + Receipt(0, 250, 0, "Guest"));
            Start(1);
            Festival("Ganesh Utsav");
            // The total row ends in 751, which is 501 + 250.
            Assert.Contains("Total | 2 | 2 | 0 | 751", Do("tap btnSummary"));
            string screen = Do("tap Pending");
            Assert.IsType<Festival_Pending>(Phone.Page);
            // Pending lists flats with no receipt, so A-101 appears and Kiran Rao, who paid, does
            // not.
            Assert.Contains("A-101 | Asha Verma (Owner) | 9000000001", screen);
            Assert.DoesNotContain("Kiran Rao", screen);
        }

        [Fact]
        public void FestivalRowDetailsListTheRowsReceiptsAndFigures()
        {
            // Event 2 is given an alias, and two member receipts are seeded for the row details to
            // list.
            Rows("update events set alias = 'Patotsav' where id = 2;" + Receipt(2, 501, 2) + Receipt(7, 301, 3));
            Start(1);
            Festival("Ganesh Utsav");
            // The row-detail action on the first list row opens the details for that row only.
            string screen = Do("action ListDetail 0 Row Detail");
            Assert.IsType<FestivalRowDetails>(Phone.Page);
            Assert.Contains("== Details for : A row", screen);
            // Kiran Rao's 501 receipt with 2 / 0 persons is listed, while the other seeded
            // receipt, whose member is Deepak, stays out.
            Assert.Contains("A-102 | Kiran Rao | 2 / 0 | 501", screen);
            Assert.DoesNotContain("Deepak", screen);
            Assert.Contains("Amount | 501", screen);
        }
    }
}
