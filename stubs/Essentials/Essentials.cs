// Stands in for the phone's side of Xamarin.Essentials: only what src calls. Each call prints what the
// phone would open or share; stubs/Phone collects these "[phone] " lines.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("[phone] open " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[phone] share \"{request.Title}\" \"{request.Text}\" {request.Uri}");
            return Task.CompletedTask;
        }
    }

    // Title is declared here, as in the package, so src's compiled reference to it binds.
    public class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }
        public string Uri { get; set; }
    }
}
