/*
 * Turns a drive-letter path into a UNC path. GetUNCPath asks WNetGetConnection which remote name a
 * drive letter maps to and replaces the drive root with it. When that call returns 2250 it falls
 * back to GetUncFromLocalDirectory, which queries WMI for a local share whose path equals the
 * file's directory and builds a machine share path from it. Any other error or unsupported input
 * hands back the original path unchanged.
 */
using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using IOPath = System.IO.Path;

namespace solreVan.Publishing.Generic {
    public static class PathHelper {
        // ReSharper disable StringLiteralTypo
        [DllImport( "mpr.dll", EntryPoint = "WNetGetConnection", CharSet = CharSet.Unicode, SetLastError = true )]
        public static extern int WNetGetConnection( [MarshalAs( UnmanagedType.LPTStr )] string localName, [MarshalAs( UnmanagedType.LPTStr )] StringBuilder remoteName, ref int length );
        // ReSharper restore StringLiteralTypo

        public static string GetUNCPath( string originalPath ) {
            var sb = new StringBuilder( 512 );
            int size = sb.Capacity;
            // Needs at least three characters with a colon second, so "C:\x" qualifies but a bare
            // "C:" is passed through.
            if (originalPath.Length > 2 && originalPath[1] == ':') {
                char c = originalPath[0];
                if (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z') {
                    // Only the two-character drive part is sent; size carries the 512-character
                    // buffer length in and the needed length out.
                    int error = WNetGetConnection( originalPath.Substring( 0, 2 ), sb, ref size );
                    if (error == 2250) {
                        return GetUncFromLocalDirectory( originalPath );
                    }
                    if (error != 0) {
                        return originalPath;
                    }
                    // Example: drive Z: mapped to \\srv\data and "Z:\a\b.txt" gives the full path
                    // minus root "Z:\", that is "a\b.txt", which Combine joins to
                    // "\\srv\data\a\b.txt".
                    string path = IOPath.GetFullPath( originalPath ).Substring( IOPath.GetPathRoot( originalPath ).Length );
                    return IOPath.Combine( sb.ToString().TrimEnd(), path );
                }
            }
            return originalPath;
        }

        public static string GetUncFromLocalDirectory( string originalPath ) {
            if (String.IsNullOrEmpty( originalPath )) {
                throw new ArgumentNullException( "originalPath" );
            }
            string fileName = IOPath.GetFileName( originalPath );
            string theDirName = IOPath.GetDirectoryName( originalPath );
            if (theDirName == null) {
                return originalPath;
            }

            // Backslashes are doubled and single quotes escaped so the directory fits inside the
            // quoted WQL string literal.
            var query = new ManagementObjectSearcher( "SELECT Name FROM Win32_share WHERE path ='" + theDirName.Replace( @"\", @"\\" ).Replace( "'", @"\'" ) + "'" );
            ManagementObjectCollection queryCollection = query.Get();
            // Only a single matching share is used; zero or several matches leave the path as
            // given.
            if (queryCollection.Count == 1) {
                foreach (ManagementObject mo in query.Get()) {
                    var directoryName = mo["Name"] as string;
                    // The file name is appended straight to the share, which holds because the
                    // share's path equals the file's own directory.
                    string path = @"\\" + Environment.MachineName + @"\" + directoryName + @"\" + fileName;
                    return path;
                }
            }

            return originalPath;
        }
    }
}
