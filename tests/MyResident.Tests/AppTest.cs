// Each test starts the API stand-in in this process on a free loopback port with a fresh database, points
// the app at it, and drives the real App and its pages through the stand-in phone's own class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using StandIn;
using Xunit;

// Xamarin.Forms keeps the running app in statics (Application.Current, InitData): one app at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MyResident.Tests
{
    public abstract class AppTest : IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory("myresident-").FullName;
        readonly WebApplication api;
        protected readonly Phone Phone = new Phone();

        protected AppTest()
        {
            api = ResidentApi.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--db", Path.Combine(dir, "test.db") });
            api.StartAsync().GetAwaiter().GetResult();
        }

        string Props => Path.Combine(dir, "phone.props");

        /// <summary>Starts the app; with a member id, as a phone that remembers that member's sign-in.</summary>
        protected string Start(int? member = null)
        {
            if (member != null) File.WriteAllText(Props, $"MemberID=Int32:{member}\n");
            return Phone.Start(api.Urls.First() + "/", Props);
        }

        /// <summary>Runs the commands in turn and returns all the phone printed.</summary>
        protected string Do(params string[] commands) => string.Concat(commands.Select(Phone.Do));

        /// <summary>Taps the page's image-only add button, by the number the phone prints beside it.</summary>
        protected string TapAdd() => Do("tap " + Regex.Match(Do(""), @"#(\d+) Button \[icon_add\.png\]", RegexOptions.RightToLeft).Groups[1].Value);

        /// <summary>Reads the API stand-in's database, as a check of what the app wrote.</summary>
        protected List<object[]> Rows(string sql)
        {
            using var db = new SqliteConnection("Data Source=" + Path.Combine(dir, "test.db"));
            db.Open();
            using var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            using var r = cmd.ExecuteReader();
            var rows = new List<object[]>();
            while (r.Read()) { var row = new object[r.FieldCount]; r.GetValues(row); rows.Add(row); }
            return rows;
        }

        /// <summary>Stops the API stand-in, as a phone that has lost its network sees it.</summary>
        protected void StopApi() => api.StopAsync().GetAwaiter().GetResult();

        protected object Scalar(string sql) => Rows(sql).FirstOrDefault()?[0];

        /// <summary>A count or whole amount from the database.</summary>
        protected long Number(string sql) => Convert.ToInt64(Scalar(sql));

        public void Dispose()
        {
            if (Phone.App != null && !Phone.Closed) Phone.Do("quit");
            api.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)api).Dispose();
            SqliteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }
    }
}
