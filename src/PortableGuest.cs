/*
 * Reads an invite URL stored as a trailer at the end of its own executable, checks it, and opens
 * it with the shell. With the single argument --verify-invite it only checks and returns 0 or 1,
 * without showing anything.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

internal static class PortableGuest
{
    [STAThread]
    private static int Main(string[] args)
    {
        try
        {
            string inviteUrl;
            using (var fileStream = File.OpenRead(Assembly.GetExecutingAssembly().Location))
            using (var reader = new BinaryReader(fileStream))
            {
                // The final four bytes hold the URL's UTF-8 byte count as a little-endian Int32,
                // with the URL just before them, so a 30-byte URL fills the file's last 34 bytes.
                fileStream.Seek(-4, SeekOrigin.End);
                var length = reader.ReadInt32();
                if (length <= 0 || length > 512 || length > fileStream.Length - 4) throw new InvalidDataException();
                fileStream.Seek(-4 - length, SeekOrigin.End);
                inviteUrl = Encoding.UTF8.GetString(reader.ReadBytes(length));
            }
            Uri uri;
            // An ordinary invite must be a bare https origin on a dotted DNS host.
            // trycloudflare.com hosts are excluded here and must match the stricter pattern below.
            var ordinaryValid = Uri.TryCreate(inviteUrl, UriKind.Absolute, out uri) &&
                uri.Scheme == "https" && uri.HostNameType == UriHostNameType.Dns && uri.Host.Contains(".") &&
                !uri.IsLoopback && !uri.Host.EndsWith(".trycloudflare.com", StringComparison.OrdinalIgnoreCase) &&
                uri.UserInfo.Length == 0 && uri.AbsolutePath == "/" && uri.Query.Length == 0 && uri.Fragment.Length == 0;
            var quickTunnelValid = Regex.IsMatch(inviteUrl, "\\Ahttps://[a-z0-9-]+\\.trycloudflare\\.com/#club=[A-Za-z0-9_-]{43}\\z");
            if (!ordinaryValid && !quickTunnelValid)
                throw new InvalidDataException();
            if (args.Length == 1 && args[0] == "--verify-invite") return 0;
            var info = new ProcessStartInfo(inviteUrl) { UseShellExecute = true };
            Process.Start(info);
            return 0;
        }
        catch (Exception)
        {
            // Every failure returns 1, and the dialog is skipped in verify mode.
            if (args.Length != 1 || args[0] != "--verify-invite")
                MessageBox.Show("Запрошення пошкоджене. Попросіть господаря завантажити новий EXE.", "Spin Arena");
            return 1;
        }
    }
}
