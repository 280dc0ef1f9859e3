using System;
using System.Text.RegularExpressions;
using MyResident.Views;
using Xunit;

namespace MyResident.Tests
{
    /// <summary>Maintenance and tenant funds, festival income and expenses (jobs 21-30).</summary>
    public class FundsTests : AppTest
    {
        const string Period = "2025-2026";

        string Maintenance(string section) => Do("menu Maintenance Funds", "row " + section);
        string Festival(string page) => Do("menu Festival Income/Exp.", "row " + page);
        /// <summary>Taps the floating add button (an image button with no text: found by its printed number).</summary>
        string MemberReceipt(string member, string amount)
        {
            TapAdd();
            return Do("row ListDetail0 " + member, "type Amount " + amount, "tap BtnSave", "alert");
        }
        string OthersReceipt(string from, string amount)
        {
            TapAdd();
            return Do("tap Others", "type txtRecdFrom " + from, "type Amount3 " + amount, "tap BtnSave3");
        }
        double Number(string sql) => Convert.ToDouble(Scalar(sql));

        [Fact]
        public void MaintenanceFundsOpenEachSectionOfThePeriod()
        {
            Start(1);
            string screen = Do("menu Maintenance Funds");
            Assert.IsType<MaintenanceSelector>(Phone.Page);
            Assert.Contains("Pending Maintenance " + Period + " | 96000", screen);
            Assert.Contains("Pending Tenant Charges " + Period + " | 3000", screen);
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
            Start(4);
            Maintenance("Pending Maintenance");
            Assert.Contains("( A-102 ) : Kiran Rao", Do("row A-102"));
            string screen = Do("type TxtRecNo R-7", "type TxtAmount 5000", "type TxtBankName HDFC", "tap Save");
            Assert.Equal("Information...: Receipt added", Phone.Alert);
            Assert.Contains("A-102 | Kiran Rao | 7000", screen);
            Assert.Equal(5000, Number($"select amount from maintreceipts where blockid = 2 and yearfromto = '{Period}' and recno = 'R-7' and bankname = 'HDFC' and recdby = 4"));
        }

        [Fact]
        public void MaintenanceReceiptsAreSearchedAndEdited()
        {
            Start(1);
            Maintenance("Pending Maintenance");
            Do("row A-102", "type TxtRecNo R-1", "tap Save", "alert", "row A-101", "type TxtRecNo R-2", "tap Save", "alert", "back");
            Assert.Contains("Count : 2", Do("row Maintenance Receipts"));
            string screen = Do("type SearchinListView kiran");
            Assert.Contains("Count 1", screen);
            Assert.DoesNotContain("Asha Verma", screen);
            Assert.Contains("Entry TxtRecNo: \"R-1\"", Do("row 0"));
            Do("type TxtAmount 6000", "pick PicRecType CH", "type TxtBankName SBI", "tap Save");
            Assert.Equal("Information...: Receipt updated", Phone.Alert);
            Assert.Equal(2L, Scalar("select count(*) from maintreceipts"));
            Assert.Equal("6000|CH|SBI", Scalar("select cast(amount as int) || '|' || rectype || '|' || bankname from maintreceipts where blockid = 2 and recno = 'R-1'"));
        }

        [Fact]
        public void MaintenanceReceiptWithShortAmountOrNoReceiptNoIsRefused()
        {
            Start(4);
            Maintenance("Pending Maintenance");
            Do("row A-101", "type TxtRecNo R-1", "type TxtAmount 50", "tap Save");
            Do("type TxtAmount 500", "type TxtRecNo", "tap Save");
            Assert.Null(Phone.Alert);
            Assert.Contains("lblMemberName: ( A-101 )", Do(""));
            Assert.Equal(0L, Scalar("select count(*) from maintreceipts"));
        }

        [Fact]
        public void OnlyAdminAndTreasurerOpenAReceiptOnTheMaintenancePages()
        {
            Start(2);
            Assert.DoesNotContain("TxtRecNo", Maintenance("Pending Maintenance") + Do("row A-101"));
            Assert.DoesNotContain("TxtRecNo", Do("back", "row Pending Tenant Charges", "row Neha"));
        }

        [Fact]
        public void PendingTenantChargeTakesAReceipt()
        {
            Start(4);
            Maintenance("Pending Tenant Charges");
            Assert.Contains("Entry TxtAmount: \"3000\"", Do("row Neha Joshi"));
            string screen = Do("type TxtRecNo T-1", "type TxtAmount 1000", "tap Save");
            Assert.Equal("Message: Tenant receipt added", Phone.Alert);
            Assert.Contains("A-103 | Neha Joshi | 2000", screen);
            Assert.Equal(1000, Number($"select r.amount from tenantreceipts r join tenantcharges c on c.id = r.charge_id where c.memberid = 3 and c.yearfromto = '{Period}' and r.recno = 'T-1'"));
        }

        [Fact]
        public void TenantReceiptsAreListedAndEdited()
        {
            Start(1);
            Maintenance("Pending Tenant Charges");
            Do("row Neha", "type TxtRecNo T-1", "type TxtAmount 1000", "tap Save", "alert", "back");
            Assert.Matches(@"A-103 \| Neha Joshi \| \d\d-\w{3}-\d{4} \| 1000", Do("row Tenant Receipts"));
            Assert.Contains("( A-103 ) : Neha Joshi", Do("row 0"));
            Do("type TxtAmount 1500", "pick PicRecType CH", "tap Save");
            Assert.Equal("Message: Tenant receipt updated", Phone.Alert);
            Assert.Contains("| 1500", Do("alert"));
            Assert.Equal("1|1500|CH", Scalar("select count(*) || '|' || cast(max(amount) as int) || '|' || max(rectype) from tenantreceipts"));
        }

        [Fact]
        public void FestivalEventsShowTheirNetAmountsAndOpenTheirPages()
        {
            Start(1);
            Festival("Ganesh Utsav");
            Assert.IsType<EventFundCollection>(Phone.Page);
            OthersReceipt("Guest", "500");
            Do("back", "row Ganesh Expenses");
            Assert.IsType<Events_Expenses>(Phone.Page);
            TapAdd();
            Do("type txtPayTo Florist", "type Amount 200", "tap BtnSave", "alert");
            string screen = Do("back");
            Assert.IsType<DharmikEventSelector>(Phone.Page);
            Assert.Contains("Ganesh Utsav | Balance 300 on Hand | 500", screen);
            Assert.Contains("Navratri Utsav | 0", screen);
        }

        [Fact]
        public void FestivalCollectionAddsEditsAndDeletesMemberAndOthersReceipts()
        {
            Start(1);
            Festival("Ganesh Utsav");
            TapAdd();
            Assert.Contains("( A-102 ) : Kiran Rao", Do("row ListDetail0 Kiran"));
            string screen = Do("type txtRecNo 5", "type Amount 501", "tap BtnSave", "alert");
            Assert.Contains("Record(s) 1", screen);
            Assert.Contains("Total : 501.00", screen);
            screen = OthersReceipt("Guest", "250");
            Assert.Contains("Guest | Guest | 6 | 250", screen);
            Assert.Contains("Total : 751.00", screen);
            Assert.DoesNotContain("ListDetail0", screen);

            Assert.Contains("A-102 | Kiran Rao | 5 | 601", Do("row ListDetail Kiran", "type Amount 601", "tap BtnSave", "alert"));
            screen = Do("row ListDetail Guest", "type Amount3 300", "tap BtnSave3");
            Assert.Contains("Record(s) 2", screen);
            Assert.Contains("Total : 901.00", screen);
            Assert.Equal("2:601:,0:300:Guest", Scalar("select group_concat(memberid || ':' || cast(amount as int) || ':' || recdfrom) from eventreceipts where fundfor = 2"));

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
            Do("row ListDetail0 Kiran", "tap BtnSave");
            Assert.Equal("Error: Wrong Amount", Phone.Alert);
            Do("alert", "tap Close");
            TapAdd();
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
            Do("type txtPayTo Decorators", "tap BtnSave");
            Assert.Equal("Error: Wrong Amount", Phone.Alert);
            Do("alert", "date picExpDate 2026-09-01", "type txtRemarks Pandal", "type Amount 4000", "tap BtnSave");
            Assert.Equal("Response: Expense added", Phone.Alert);
            string screen = Do("alert");
            TapAdd();
            screen += Do("type txtPayTo Sweets", "type Amount 1500", "tap BtnSave", "alert");
            Assert.Contains("01-Sep-2026 | DECORATORS | Pandal | 4000", screen);
            Assert.Contains("Total : 5500.00", screen);
            screen = Do("type 1 decor");
            Assert.Contains("DECORATORS", screen);
            Assert.DoesNotContain("SWEETS", screen);
            Do("type 1", "row Sweets", "type Amount 1700", "tap BtnSave");
            Assert.Equal("Response: Expense updated", Phone.Alert);
            screen = Do("alert", "row Decorators", "tap BtnDelete");
            Assert.Contains("Record(s) 1", screen);
            Assert.Contains("Total : 1700.00", screen);
            Assert.Equal("12|SWEETS|1700", Scalar("select group_concat(fundfor || '|' || payto || '|' || cast(amount as int)) from eventexpenses"));
        }

        [Fact]
        public void FestivalEditingFollowsTheEventsPermittedUserType()
        {
            Start(1);
            Do("menu User Rights", "row Deepak", "pick picType Festival Collector", "tap BtnSave", "alert", "quit");
            Start(7);
            Assert.Contains("btnSummary", Festival("Ganesh Utsav"));
            Assert.DoesNotContain("icon_add.png", Do("back", "row Ganesh Expenses"));
            Do("quit");
            Start(2);
            Assert.DoesNotContain("btnSummary", Festival("Ganesh Utsav"));
            Assert.DoesNotContain("icon_add.png", Do(""));
        }

        [Fact]
        public void FestivalSummaryCountsReceiptsAndPendingListsMembersWithout()
        {
            Start(1);
            Festival("Ganesh Utsav");
            MemberReceipt("Kiran", "501");
            OthersReceipt("Guest", "250");
            string screen = Do("tap btnSummary");
            Assert.Contains("Owner | 1 | 2 | 0 | 501", screen);
            Assert.Contains("Others | 1 | 0 | 0 | 250", screen);
            Assert.Contains("Total | 2 | 2 | 0 | 751", screen);
            screen = Do("tap Pending");
            Assert.IsType<Festival_Pending>(Phone.Page);
            Assert.Contains("Record(s) 8", screen);
            Assert.Contains("A-101 | Asha Verma (Owner) | 9000000001", screen);
            Assert.DoesNotContain("Kiran Rao", screen);
        }

        [Fact]
        public void FestivalRowDetailsListTheRowsReceiptsAndFigures()
        {
            Start(1);
            Festival("Ganesh Utsav");
            MemberReceipt("Kiran", "501");
            MemberReceipt("Deepak", "301");
            string screen = Do("action ListDetail 0 Row Detail");
            Assert.IsType<FestivalRowDetails>(Phone.Page);
            Assert.Contains("== Details for : A row", screen);
            Assert.Contains("Record(s) 1", screen);
            Assert.Contains("A-102 | Kiran Rao | 2 / 0 | 501", screen);
            Assert.DoesNotContain("Deepak", screen);
            foreach (var figure in new[] { "Flats | 3", "Receipts | 1", "Amount | 501", "Persons | 2" })
                Assert.Contains(figure, screen);
        }
    }
}
