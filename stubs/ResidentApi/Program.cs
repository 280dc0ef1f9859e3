// Stand-in for the resident-society API server (InitData.URL) that the MyResident app talks to:
// an ASP.NET Core minimal API over one SQLite file. The generic "sql" call runs the app's own SQL
// (SQL Server's dialect, with isnull/getdate/datediff added on the connection, and the procedures
// of procedures.sql called by name); the REST calls read and write the tables with parameters.
// Every reply comes from the database. Start it with
//   dotnet run --project stubs/ResidentApi -- --urls http://127.0.0.1:5080 [--db FILE]
// (default FILE: resident.db in the working directory; a new file gets schema.sql and seed.sql).
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace ResidentApi;

public static class Program
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>Builds the server from command-line style arguments (--urls URL, --db FILE), so a
    /// test can also start it in its own process (StartAsync).</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var db = new Db(Path.GetFullPath(builder.Configuration["db"] ?? "resident.db"));
        var app = builder.Build();
        Api.Map(app, db);
        return app;
    }
}

static class Api
{
    const string Plain = "text/plain; charset=utf-8";

    static Task Text(HttpContext c, string s)
    {
        c.Response.ContentType = Plain;
        return c.Response.WriteAsync(s);
    }

    /// <summary>The SQL of "sql?query=SQL" as the app sends it: not URL-encoded, so everything
    /// after "query=" is the statement ('+' and '&amp;' included).</summary>
    static string RawQuery(HttpRequest r)
    {
        var m = Regex.Match(r.QueryString.Value ?? "", "[?&]query=(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        return m.Success ? Uri.UnescapeDataString(m.Groups[1].Value) : "";
    }

    public static void Map(WebApplication app, Db db)
    {
        app.MapGet("/sql", c => db.Sql(c, RawQuery(c.Request)));
        app.MapPost("/sql", async c => { var i = await In.Of(c); await db.Sql(c, i.S("sql")); });

        // Sign-in: a new OTP for the active member with that number; [] for an unknown number.
        app.MapPost("/Login", async c =>
        {
            var i = await In.Of(c);
            string mobile = i.S("mobileno");
            var id = db.Scalar("select memberid from membermst where active = 1 and @m <> '' and (contactno = @m or alternateno = @m) order by memberid limit 1", ("@m", mobile));
            if (id != null)
            {
                string otp = Random.Shared.Next(1000, 10000).ToString(CultureInfo.InvariantCulture);
                db.Exec("update membermst set otp = @o where memberid = @id", ("@o", otp), ("@id", id));
                Console.WriteLine($"OTP for {mobile} (member {id}): {otp}");
            }
            await db.Rows(c, "select MemberID, BlockID, MemberName, ContactNo, alternateno, usertype, otp, PendingAmount, hallbooking, maintenance, complaint, addvehicle from vw_jdata where MemberID = @id and active = 1", ("@id", id));
        });
        app.MapGet("/login", async c =>
        {
            var i = await In.Of(c);
            long id = i.I("id");
            db.Exec(@"insert into mobilelogin(memberid, devicetoken, devicename, lastlogin_dt)
                      select memberid, @t, @d, @now from membermst where memberid = @id and active = 1
                      on conflict(memberid, devicetoken) do update set devicename = excluded.devicename, lastlogin_dt = excluded.lastlogin_dt",
                ("@id", id), ("@t", i.S("devicetoken")), ("@d", i.S("DeviceInfo")), ("@now", Db.Now()));
            await db.Rows(c, "select MemberID, BlockID, MemberName, usertype, hallbooking, maintenance, complaint, addvehicle from vw_jdata where MemberID = @id and active = 1", ("@id", id));
        });
        app.MapGet("/login/GetMemberInfo", async c =>
            await db.Rows(c, "select MemberID, BlockID, MemberName, PendingAmount from vw_jdata where MemberID = @id", ("@id", (await In.Of(c)).I("id"))));

        // The app store's lookup (the phone sends the app's store requests here as to a proxy).
        app.MapGet("/lookup", async c =>
        {
            var v = db.Scalar("select version from storeapps where bundleid = @b", ("@b", (await In.Of(c)).S("bundleId"))) as string;
            // Each result carries only the version field. The public App Store lookup returns many
            // more fields for each app it finds.
            await c.Response.WriteAsJsonAsync(new { resultCount = v == null ? 0 : 1, results = v == null ? [] : new[] { new { version = v } } });
        });

        app.MapGet("/NoticeBoard", c => db.Rows(c, @"select id, noticedate, onboard, enddate, noticedate as dateTime from noticeboard
            where substr(noticedate, 1, 10) <= @d and substr(enddate, 1, 10) >= @d order by noticedate desc, id desc",
            ("@d", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
        app.MapPost("/NoticeBoard", async c =>
        {
            var i = await In.Of(c);
            var p = new[] { ("@id", (object?)i.I("id")), ("@n", i.D("noticedate") ?? Db.Today()), ("@o", i.S("onboard")), ("@e", i.D("enddate") ?? i.D("noticedate") ?? Db.Today()) };
            await Save(c, db, i.I("id") == 0, "insert into noticeboard(noticedate, onboard, enddate) values (@n, @o, @e)",
                "update noticeboard set noticedate = @n, onboard = @o, enddate = @e where id = @id", p, "Notice");
        });

        // Flats and members.
        app.MapGet("/Block", async c => await db.Rows(c, "select * from vw_blockmaster where blockid = @id", ("@id", (await In.Of(c)).I("id"))));
        app.MapPost("/Block", async c =>
        {
            var i = await In.Of(c);
            await Text(c, Saved(db.Exec("update flats set firstname = @f, secondname = @s where blockid = @id",
                ("@id", i.I("blockid")), ("@f", i.S("firstname")), ("@s", i.S("secondname"))), "Owner names saved"));
        });
        app.MapGet("/Block/GetShareInfo", async c => await db.Rows(c, @"select s.recno, s.recddate, s.sharefund from sharefund s
            join membermst m on m.blockid = s.blockid where m.memberid = @id order by s.recddate", ("@id", (await In.Of(c)).I("id"))));
        app.MapGet("/Block/GetReceiptInfo", async c => await db.Rows(c, @"select r.recno, r.recdate, r.amount, r.bankname from maintreceipts r
            join membermst m on m.blockid = r.blockid where m.memberid = @id order by r.recdate desc, r.recid desc", ("@id", (await In.Of(c)).I("id"))));
        app.MapPost("/Block/BlockMember", async c =>
        {
            var i = await In.Of(c);
            var p = new[] { ("@id", (object?)i.I("memberid")), ("@b", i.I("blockid")), ("@n", i.S("membername")), ("@c", i.S("contactno")),
                ("@a", i.S("alternateno")), ("@w", i.S("whatsappno")), ("@t", i.S("membertype") is "" ? "Owner" : i.S("membertype")),
                ("@e", i.S("email")), ("@act", i.B("active")) };
            await Save(c, db, i.I("memberid") == 0, "insert into membermst(blockid, membername, contactno, alternateno, whatsappno, membertype, email, active) values (@b, @n, @c, @a, @w, @t, @e, @act)",
                "update membermst set blockid = @b, membername = @n, contactno = @c, alternateno = @a, whatsappno = @w, membertype = @t, email = @e, active = @act where memberid = @id", p, "Member");
        });
        app.MapGet("/Profile", async c => await db.Rows(c, "select membername, membertype, contactno, alternateno, whatsappcountry, whatsappno from membermst where memberid = @id", ("@id", (await In.Of(c)).I("id"))));
        app.MapPost("/Profile", async c =>
        {
            var i = await In.Of(c);
            object? wc = i.Opt("whatsappcountry") is string s && s != "" ? i.I("whatsappcountry") : null;
            await Text(c, Saved(db.Exec(@"update membermst set membername = coalesce(nullif(@n, ''), membername), membertype = coalesce(nullif(@t, ''), membertype),
                contactno = coalesce(nullif(@c, ''), contactno), alternateno = coalesce(@a, alternateno), whatsappcountry = coalesce(@wc, whatsappcountry),
                whatsappno = coalesce(@w, whatsappno) where memberid = @id",
                ("@id", i.I("memberid")), ("@n", i.Opt("membername")), ("@t", i.Opt("membertype")), ("@c", i.Opt("contactno")),
                ("@a", i.Opt("alternateno")), ("@wc", wc), ("@w", i.Opt("whatsappno"))), "Profile saved"));
        });
        app.MapPost("/familydetails", async c =>
        {
            var i = await In.Of(c);
            var p = new[] { ("@id", (object?)i.I("subid")), ("@m", i.I("memberid")), ("@n", i.S("membername")), ("@g", i.S("gender")),
                ("@r", i.S("relation")), ("@bd", i.D("birthdate")), ("@o", i.S("occupation") is "" ? "None" : i.S("occupation")),
                ("@bg", i.S("bloodgroup") is "" ? "None" : i.S("bloodgroup")), ("@od", i.S("occupdetails")), ("@vs", i.I("VoterSrNo")),
                ("@vi", i.S("VoterID")), ("@u", i.I("updateby")), ("@now", Db.Now()) };
            await Save(c, db, i.I("subid") == 0, @"insert into submember(memberid, membername, gender, relation, birthdate, occupation, bloodgroup, occupdetails, votersrno, voterid, updateby, updateon)
                    select @m, @n, @g, @r, @bd, @o, @bg, @od, @vs, @vi, @u, @now where exists(select 1 from membermst where memberid = @m)",
                @"update submember set membername = @n, gender = @g, relation = @r, birthdate = @bd, occupation = @o, bloodgroup = @bg,
                    occupdetails = @od, votersrno = @vs, voterid = @vi, updateby = @u, updateon = @now where subid = @id", p, "Family member");
        });
        app.MapGet("/familydetails/delete", async c =>
            await Text(c, Saved(db.Exec("delete from submember where subid = @id", ("@id", (await In.Of(c)).I("tID"))), "Family member deleted")));

        // Vehicles.
        app.MapGet("/vehicle", async c => await db.Rows(c, @"select id as ID, memberid as MemberID, vehiclename as VehicleName, vehicleno as VehicleNo,
            vehicletype as VehicleType, company as Company, updateby as UpdateBy, updateon as UpdateOn from membervehicle where memberid = @id order by id",
            ("@id", (await In.Of(c)).I("id"))));
        app.MapPost("/vehicle", async c =>
        {
            var i = await In.Of(c);
            var p = new[] { ("@id", (object?)i.I("vehicleid")), ("@m", i.I("memberid")), ("@n", i.S("vehiclename")), ("@no", i.S("vehicleno").ToUpperInvariant()),
                ("@t", i.S("vehicletype")), ("@c", i.S("company")), ("@by", i.I("updateby")), ("@now", Db.Now()) };
            await Save(c, db, i.I("vehicleid") == 0, @"insert into membervehicle(memberid, vehiclename, vehicleno, vehicletype, company, updateby, updateon)
                    select @m, @n, @no, @t, @c, @by, @now where exists(select 1 from membermst where memberid = @m)",
                "update membervehicle set vehiclename = @n, vehicleno = @no, vehicletype = @t, company = @c, updateby = @by, updateon = @now where id = @id", p, "Vehicle");
        });
        app.MapGet("/vehicle/VehicleType", c => db.Rows(c, "select vehicletype as VehicleType from vehicletypes order by vehicletype"));
        app.MapGet("/vehicle/vehiclecompany", c => db.Rows(c, "select company as Company from vehiclecompanies order by company"));
        app.MapGet("/vehicle/delete", async c =>
        {
            long id = (await In.Of(c)).I("id");
            db.Exec("delete from vehicletrips where vehicleid = @id", ("@id", id));
            await Text(c, Saved(db.Exec("delete from membervehicle where id = @id", ("@id", id)), "Vehicle deleted"));
        });

        // Reviews.
        app.MapGet("/review", c => db.Rows(c, @"select r.id, r.memberid, coalesce(m.membername, '') as membername, coalesce(f.blockno, '') as blockno,
            r.review_date, r.review_type, r.review from review r left join membermst m on m.memberid = r.memberid
            left join flats f on f.blockid = m.blockid order by r.review_date desc, r.id desc"));
        app.MapGet("/review/GetReviewType", c => db.Rows(c, "select compfor as Compfor from reviewtypes order by rowid"));
        app.MapPost("/review", async c =>
        {
            var i = await In.Of(c);
            var p = new[] { ("@id", (object?)i.I("id")), ("@m", i.I("memberid")), ("@t", i.S("review_type")), ("@r", i.S("review")), ("@now", Db.Now()) };
            await Save(c, db, i.I("id") == 0, "insert into review(memberid, review_date, review_type, review) select @m, @now, @t, @r where exists(select 1 from membermst where memberid = @m)",
                "update review set review_type = @t, review = @r where id = @id and memberid = @m", p, "Review");
        });

        // Maintenance and tenant receipts.
        app.MapPost("/Maintenance", async c =>
        {
            var i = await In.Of(c);
            var p = new[] { ("@id", (object?)i.I("recid")), ("@b", i.I("blockid")), ("@y", i.S("YearFromTo")), ("@no", i.S("recno")),
                ("@d", i.D("recdate") ?? Db.Today()), ("@t", i.S("rectype") is "" ? "CA" : i.S("rectype")), ("@a", i.N("amount")),
                ("@bank", i.S("bankname")), ("@by", i.I("RecdBy")) };
            await Save(c, db, i.I("recid") == 0, "insert into maintreceipts(blockid, yearfromto, recno, recdate, rectype, amount, bankname, recdby) values (@b, @y, @no, @d, @t, @a, @bank, @by)",
                "update maintreceipts set blockid = @b, yearfromto = @y, recno = @no, recdate = @d, rectype = @t, amount = @a, bankname = @bank, recdby = @by where recid = @id", p, "Receipt");
        });
        app.MapGet("/Tenant/Receipts", async c =>
            await db.Rows(c, @"select id, charge_id, recdate, recno, amount, rectype, bankname, rowno, memberid, blockno, membername
                from vw_tenant_receipts where @y = '' or yearfromto = @y order by blockno, recdate", ("@y", (await In.Of(c)).S("yearfromto"))));
        app.MapPost("/Tenant/Receipts", async c =>
        {
            var i = await In.Of(c);
            var p = new[] { ("@id", (object?)i.I("id")), ("@c", i.I("charge_id")), ("@d", i.D("recdate") ?? Db.Today()), ("@no", i.S("recno")),
                ("@a", i.N("amount")), ("@t", i.S("rectype") is "" ? "CA" : i.S("rectype")), ("@bank", i.S("bankname")), ("@by", i.I("recdby")) };
            await Save(c, db, i.I("id") == 0, "insert into tenantreceipts(charge_id, recdate, recno, amount, rectype, bankname, recdby) values (@c, @d, @no, @a, @t, @bank, @by)",
                "update tenantreceipts set charge_id = @c, recdate = @d, recno = @no, amount = @a, rectype = @t, bankname = @bank, recdby = @by where id = @id", p, "Tenant receipt");
        });

        // Festival funds: receipts of collection pages (fundfor 1-10), expenses of expense pages (11-20).
        app.MapPost("/EventFunds", async c =>
        {
            var i = await In.Of(c);
            long id = i.I("id"), f = i.I("fundfor");
            var p = new[] { ("@id", (object?)id), ("@f", f), ("@m", i.I("memberid")), ("@a", i.N("amount")), ("@no", i.I("recno")),
                ("@p", i.I("persons")), ("@pf", i.I("persons_fast")), ("@by", i.I("recdby")), ("@from", i.S("recdfrom")), ("@now", Db.Now()) };
            await Save(c, db, id == 0, @"insert into eventreceipts(fundfor, memberid, amount, recno, persons, persons_fast, recdby, recdfrom, recdate, recddate)
                    values (@f, @m, @a, case when @no > 0 then @no else (select coalesce(max(recno), 0) + 1 from eventreceipts where fundfor = @f) end,
                    @p, @pf, @by, @from, @now, @now)",
                @"update eventreceipts set memberid = @m, amount = @a, recno = @no, persons = @p, persons_fast = @pf, recdby = @by,
                    recdfrom = @from, recddate = @now where id = @id and fundfor = @f", p, "Receipt");
        });
        app.MapPost("/EventFunds/Delete", async c =>
        {
            var i = await In.Of(c);
            long f = i.I("fundfor");
            string table = f <= 10 ? "eventreceipts" : "eventexpenses";
            await Text(c, Saved(db.Exec($"delete from {table} where id = @id and fundfor = @f", ("@id", i.I("id")), ("@f", f)),
                f <= 10 ? "Receipt deleted" : "Expense deleted"));
        });
        app.MapPost("/eventfunds/expense", async c =>
        {
            var i = await In.Of(c);
            var p = new[] { ("@id", (object?)i.I("id")), ("@f", i.I("fundfor")), ("@d", i.D("expdate") ?? Db.Today()), ("@to", i.S("payto").ToUpperInvariant()),
                ("@r", i.S("remarks")), ("@a", i.N("amount")), ("@by", i.I("paidby")) };
            await Save(c, db, i.I("id") == 0, "insert into eventexpenses(fundfor, expdate, payto, remarks, amount, paidby) values (@f, @d, @to, @r, @a, @by)",
                "update eventexpenses set expdate = @d, payto = @to, remarks = @r, amount = @a, paidby = @by where id = @id and fundfor = @f", p, "Expense");
        });

        // The root takes a form with an action: hall blocking or complaints.
        app.MapPost("/", async c =>
        {
            var i = await In.Of(c);
            switch (i.S("action").ToLowerInvariant())
            {
                case "blockhallbooking":
                    string? from = i.D("eventstart"), to = i.D("eventend");
                    var n = db.Scalar(db.Procs["sp_chkhallavailability"], ("@p1", from), ("@p2", to));
                    if (Convert.ToInt64(n) > 0) { await Text(c, "Hall not available for these dates"); return; }
                    await Text(c, Saved(db.Exec("insert into hallbooking(memberid, event, eventstart, eventend, bookingdate, bookedby) values (@m, @e, @f, @t, @now, @by)",
                        ("@m", i.I("memberid")), ("@e", i.S("event")), ("@f", from), ("@t", to), ("@now", Db.Now()), ("@by", i.I("bookedby"))), "Hall blocked"));
                    return;
                case "addupdatecomplaint":
                    var p = new[] { ("@id", (object?)i.I("id")), ("@m", i.I("memberid")), ("@c", i.S("compfor")), ("@r", i.S("remarks")), ("@now", Db.Now()) };
                    await Save(c, db, i.I("id") == 0, "insert into complaint(memberid, regdate, compfor, remarks) select @m, @now, @c, @r where exists(select 1 from membermst where memberid = @m)",
                        "update complaint set compfor = @c, remarks = @r where id = @id and resolvedon is null", p, "Complaint");
                    return;
            }
        });
    }

    static string Saved(int changed, string what) => changed > 0 ? what : "Nothing changed: no such record";

    /// <summary>Adds (id 0) or updates a row; the reply says which, e.g. "Notice added".</summary>
    static Task Save(HttpContext c, Db db, bool add, string insert, string update, (string, object?)[] p, string what) =>
        Text(c, Saved(db.Exec(add ? insert : update, p), what + (add ? " added" : " updated")));
}

/// <summary>A request's fields: the form body first, then the query string (names ignore case).</summary>
sealed class In
{
    readonly IFormCollection f;
    readonly IQueryCollection q;
    In(IFormCollection f, IQueryCollection q) { this.f = f; this.q = q; }
    public static async Task<In> Of(HttpContext c) =>
        new(c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty, c.Request.Query);
    public string? Opt(string k) => f.TryGetValue(k, out var v) || q.TryGetValue(k, out v) ? v.ToString().Trim() : null;
    public string S(string k) => Opt(k) ?? "";
    public long I(string k) => decimal.TryParse(S(k), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? (long)d : 0;
    public double N(string k) => double.TryParse(S(k), NumberStyles.Number, CultureInfo.InvariantCulture, out var d) ? d : 0;
    public string? D(string k) => Db.Stored(S(k));
    public int B(string k) => S(k).ToLowerInvariant() is "true" or "1" or "on" or "yes" ? 1 : 0;
}

/// <summary>The SQLite file: made from schema.sql and seed.sql when new; each connection gets the
/// SQL Server functions the app's SQL uses.</summary>
sealed class Db
{
    const string Fmt = "yyyy-MM-dd HH:mm:ss";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] Formats = { Fmt, "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "dd-MMM-yyyy", "d-MMM-yyyy", "dd-MMM-yyyy HH:mm:ss", "dd-MM-yyyy" };
    static readonly JsonWriterOptions JsonOpts = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    readonly string cs;
    internal readonly Dictionary<string, string> Procs = new(StringComparer.OrdinalIgnoreCase);

    public Db(string path)
    {
        cs = new SqliteConnectionStringBuilder { DataSource = path }.ToString();
        if (!File.Exists(path) || new FileInfo(path).Length == 0)
        {
            using var c = Open();
            using var tx = c.BeginTransaction();
            foreach (var file in new[] { "schema.sql", "seed.sql" })
            {
                using var cmd = c.CreateCommand();
                cmd.Transaction = tx;
                cmd.CommandText = Resource(file);
                cmd.ExecuteNonQuery();
            }
            tx.Commit();
            Console.WriteLine($"New database {path}: schema and seed loaded");
        }
        foreach (Match m in Regex.Matches(Resource("procedures.sql"), @"^-- procedure: (\w+)[^\n]*\n(.*?)(?=^-- procedure:|\z)", RegexOptions.Multiline | RegexOptions.Singleline))
            Procs[m.Groups[1].Value] = m.Groups[2].Value.Trim();
    }

    static string Resource(string name)
    {
        using var s = typeof(Db).Assembly.GetManifestResourceStream(name) ?? throw new FileNotFoundException(name);
        return new StreamReader(s).ReadToEnd();
    }

    public static string Now() => DateTime.Now.ToString(Fmt, Inv);
    public static string Today() => DateTime.Today.ToString(Fmt, Inv);

    static bool TryDate(string? s, out DateTime d) =>
        DateTime.TryParseExact(s?.Trim(), Formats, Inv, DateTimeStyles.AllowWhiteSpaces, out d)
        || DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces, out d);

    /// <summary>A date as the app sends it (dd-MMM-yyyy) in the stored form, or null.</summary>
    public static string? Stored(string? s) => TryDate(s, out var d) ? d.ToString(Fmt, Inv) : null;

    /// <summary>datediff(day, a, b): the days from a's date to b's (the app sends no other unit).</summary>
    static long? DateDiff(string? a, string? b) =>
        TryDate(a, out var x) && TryDate(b, out var y) ? (long)(y.Date - x.Date).TotalDays : null;

    SqliteConnection Open()
    {
        var c = new SqliteConnection(cs);
        c.Open();
        // In this stub getdate gives the local time as text in the yyyy-MM-dd HH:mm:ss form, with
        // no fraction of a second. SQL Server's GETDATE gives a datetime value that does carry
        // fractional seconds.
        c.CreateFunction("getdate", () => Now());
        c.CreateFunction("isnull", (object? a, object? b) => a is null or DBNull ? b : a, true);
        // The unit argument is ignored, so every call counts whole calendar days from a to b. SQL
        // Server's DATEDIFF counts the boundaries of whichever unit it is given, such as month,
        // year or hour. A string that does not parse as a date gives null here, whereas SQL Server
        // raises a conversion error.
        c.CreateFunction("datediff", (string unit, string? a, string? b) => DateDiff(a, b), true);
        return c;
    }

    SqliteCommand Command(SqliteConnection c, string sql, (string, object?)[] ps)
    {
        var cmd = c.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (n, v) in ps) cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
        return cmd;
    }

    public int Exec(string sql, params (string, object?)[] ps)
    {
        using var c = Open();
        return Command(c, sql, ps).ExecuteNonQuery();
    }

    public object? Scalar(string sql, params (string, object?)[] ps)
    {
        using var c = Open();
        var v = Command(c, sql, ps).ExecuteScalar();
        return v is DBNull ? null : v;
    }

    /// <summary>Replies with the rows as a JSON array of objects keyed by column name ([] for none);
    /// whole numbers are written as integers.</summary>
    public async Task Rows(HttpContext ctx, string sql, params (string, object?)[] ps)
    {
        var ms = new MemoryStream();
        using (var c = Open())
        using (var r = Command(c, sql, ps).ExecuteReader())
        using (var w = new Utf8JsonWriter(ms, JsonOpts))
        {
            w.WriteStartArray();
            while (r.FieldCount > 0 && r.Read())
            {
                w.WriteStartObject();
                for (int i = 0; i < r.FieldCount; i++)
                {
                    w.WritePropertyName(r.GetName(i));
                    switch (r.GetValue(i))
                    {
                        case long l: w.WriteNumberValue(l); break;
                        case double d when d == Math.Floor(d) && Math.Abs(d) < 1e15: w.WriteNumberValue((long)d); break;
                        case double d: w.WriteNumberValue(d); break;
                        case string s: w.WriteStringValue(s); break;
                        default: w.WriteNullValue(); break;
                    }
                }
                w.WriteEndObject();
            }
            w.WriteEndArray();
        }
        ctx.Response.ContentType = "application/json; charset=utf-8";
        await ctx.Response.Body.WriteAsync(ms.ToArray());
    }

    /// <summary>The generic call: the app's SQL as written (datediff's unit and isnull quoted), or, when the
    /// first word names a procedure, that procedure's SQL with the arguments bound as @p1, @p2...</summary>
    public async Task Sql(HttpContext ctx, string sql)
    {
        sql = sql.Trim().TrimEnd(';').Trim();
        var ps = new List<(string, object?)>();
        var m = Regex.Match(sql, @"^(\w+)(.*)$", RegexOptions.Singleline);
        if (m.Success && Procs.TryGetValue(m.Groups[1].Value, out var body))
        {
            var args = Args(m.Groups[2].Value);
            for (int i = 1; body.Contains("@p" + i); i++) ps.Add(("@p" + i, i <= args.Count ? args[i - 1] : null));
            sql = body;
        }
        else
        {
            // ISNULL is an SQLite keyword (x ISNULL), so the function is called by its quoted name.
            sql = Regex.Replace(sql, @"datediff\(\s*(\w+)\s*,", "datediff('$1',", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "\"isnull\"(", RegexOptions.IgnoreCase);
        }
        try { await Rows(ctx, sql, ps.ToArray()); }
        catch (SqliteException e) { ctx.Response.StatusCode = 400; ctx.Response.ContentType = "text/plain; charset=utf-8"; await ctx.Response.WriteAsync(e.Message); }
    }

    /// <summary>A procedure call's arguments: 'quoted text' (a dd-MMM-yyyy date becomes the stored
    /// form), numbers, or NULL, separated by commas.</summary>
    static List<object?> Args(string s)
    {
        var list = new List<object?>();
        foreach (Match m in Regex.Matches(s, @"\s*(?:'((?:[^']|'')*)'|([^,\s]+))\s*(?:,|$)"))
        {
            if (m.Groups[1].Success)
            {
                string t = m.Groups[1].Value.Replace("''", "'");
                list.Add(DateTime.TryParseExact(t, "dd-MMM-yyyy", Inv, DateTimeStyles.None, out var d) ? d.ToString(Fmt, Inv) : t);
            }
            else
            {
                string t = m.Groups[2].Value;
                list.Add(long.TryParse(t, NumberStyles.Integer, Inv, out var n) ? n
                    : double.TryParse(t, NumberStyles.Float, Inv, out var x) ? x
                    : t.Equals("null", StringComparison.OrdinalIgnoreCase) ? null : t);
            }
        }
        return list;
    }
}
