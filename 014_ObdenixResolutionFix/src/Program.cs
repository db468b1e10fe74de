/*
 * Reads the current display mode of the first video controller through WMI and writes its width
 * and height into the registry display configuration of every monitor key whose name starts with
 * NOEDID. GetResolution runs the query in a separate Windows PowerShell 5.1 process and returns a
 * "width:height" string, falling back to 1920:1080 when anything fails. Main splits that string
 * and passes both parts to SetFallbackResolution. That method lists the configuration keys in an
 * in-process PowerShell, then sets the clip box and primary surface size on two sub-keys of each
 * matching key. Errors in either stage are printed to the console, not thrown.
 */
using System;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace Obdenix.ResolutionFix
{
    class Program
    {
        static void Main(string[] args)
        {
            string res = GetResolution();
            // GetResolution always returns two parts joined by ':', so indexes 0 and 1 exist.
            SetFallbackResolution(res.Split(':')[0], res.Split(':')[1]);
        }

        private static string GetResolution()
        {
            // This default is kept whenever the query or parsing below throws, because it is
            // overwritten only after both width and height have been read.
            var resolution = "1920:1080";

            try
            {
                // Get-WmiObject is a command of Windows PowerShell 5.1, gone from PowerShell 7 that this
                // program hosts: the query runs in a Windows PowerShell 5.1 process of its own.
                using (var windowsPowerShell = new PowerShellProcessInstance(new Version(5, 1), null, null, false))
                using (Runspace runspace = RunspaceFactory.CreateOutOfProcessRunspace(TypeTable.LoadDefaultTypeFiles(), windowsPowerShell))
                using (PowerShell ps = PowerShell.Create())
                {
                    // Opening the runspace starts the 5.1 process, and it must be open before
                    // Invoke can use it.
                    runspace.Open();
                    ps.Runspace = runspace;
                    ps.AddScript("(Get-WmiObject -Class Win32_VideoController).VideoModeDescription");
                    var results = ps.Invoke();
                    // Example: "1280 x 720 x 32 colors" becomes "1280x720x32colors" and splits
                    // into "1280", "720" and "32colors"; only the first two pieces are used.
                    var screenvalues = results[0].BaseObject.ToString().Replace(" ", string.Empty).Split('x');

                    var width = screenvalues[0];
                    var height = screenvalues[1];

                    // The '+' is only for console output; the returned value uses ':'.
                    Console.WriteLine(width + "+" + height);
                    resolution = width + ":" + height;
                }
            }
            catch (Exception e)
            {
                // Any failure lands here, such as an empty result making results[0] throw or a
                // description without an 'x' making screenvalues[1] throw, and the default is then
                // returned.
                Console.WriteLine(e.ToString());
            }

            return resolution;
        }

        private static string EscapeSingleQuotes(string value)
        {
            // Inside a PowerShell single-quoted string a quote is written twice, so "a'b" becomes
            // "a''b"; null passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        private static void SetFallbackResolution(string width, string height)
        {
            // Both values are placed inside single-quoted PowerShell strings below, so any
            // embedded quotes must be doubled first.
            width = EscapeSingleQuotes(width);
            height = EscapeSingleQuotes(height);

            try
            {
                using (PowerShell ps1 = PowerShell.Create())
                {
                    // -Name makes Get-ChildItem emit the sub-key names as strings, which the
                    // filter below checks by prefix.
                    ps1.AddScript("Get-ChildItem -path HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration -Name");

                    var query = ps1.Invoke().Where(s => s.BaseObject.ToString().StartsWith("NOEDID"));

                    foreach (var item in query)
                    {
                        // A base object that is not a string gives null here; EscapeSingleQuotes
                        // passes null through, and the concatenation then inserts nothing.
                        var queryItem = item.BaseObject as string;

                        Console.WriteLine("->" + queryItem);

                        queryItem = EscapeSingleQuotes(queryItem);

                        // The same six values go to the 00\00 sub-key here and to the 00 sub-key
                        // below: a clip box from (0,0) to (width,height) and a primary surface of
                        // width by height, each written as a quoted string.
                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00\\00' -Name 'DwmClipBox.left' -value '0'");
                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00\\00' -Name 'DwmClipBox.top' -value '0'");
                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00\\00' -Name 'DwmClipBox.right' -value '" + width + "'");
                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00\\00' -Name 'DwmClipBox.bottom' -value '" + height + "'");
                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00\\00' -Name 'PrimSurfSize.cx' -value '" + width + "'");
                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00\\00' -Name 'PrimSurfSize.cy' -value '" + height + "'");

                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00' -Name 'DwmClipBox.left' -value '0'");
                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00' -Name 'DwmClipBox.top' -value '0'");
                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00' -Name 'DwmClipBox.right' -value '" + width + "'");
                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00' -Name 'DwmClipBox.bottom' -value '" + height + "'");
                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00' -Name 'PrimSurfSize.cx' -value '" + width + "'");
                        ps1.AddScript("Set-Itemproperty -path 'HKLM:\\System\\CurrentControlSet\\Control\\GraphicsDrivers\\Configuration\\" + queryItem + "\\00' -Name 'PrimSurfSize.cy' -value '" + height + "'");

                        // Runs the queued scripts for this key before the loop moves on to the
                        // next one.
                        ps1.Invoke();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here skips all remaining keys; it is printed, not rethrown.
                Console.WriteLine(ex.ToString());
            }

        }
    }
}
