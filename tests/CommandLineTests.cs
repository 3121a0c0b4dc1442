/*
 * Runs the command-line tool with bad or unreachable inputs. Each test checks that the failure is
 * reported in the captured output streams, that the run still ends with the Completed line, and
 * that no backup folder or site change is left behind. The tests rely on Scratch's Out and Err and
 * on its copied site files; the target site file is compared before and after the run.
 */
using System.IO;
using Xunit;

namespace Prirador.BackupAndRecovery.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void MissingRequiredOptionPrintsUsageWithTheError()
        {
            using (var scratch = new Scratch())
            {
                scratch.Run("-u", "admin@contoso.test", "-p", "secret", "-s", Scratch.Source, "-d", "backup");

                // Only the one missing option is named in the error. The usage text listing every
                // option, including -u, also goes to standard error.
                Assert.Contains("Option '-o, --Operation' is required.", scratch.Err);
                Assert.DoesNotContain("--User' is required", scratch.Err);
                Assert.Contains("-u, --User", scratch.Err);
                Assert.Contains("Completed.", scratch.Out);
                Assert.False(Directory.Exists(Path.Combine(scratch.Dir, "backup")));
            }
        }

        [Fact]
        public void RecoveryFromMissingFolderIsLoggedAndTouchesNoSite()
        {
            using (var scratch = new Scratch())
            {
                var target = Path.Combine(scratch.Sites, "target.json");
                var before = File.ReadAllText(target);

                // The operation name is accepted in lower case here, while other tests pass it
                // capitalised.
                scratch.Run("-o", "recovery", "-s", "no-such-backup", "-d", Scratch.Target, "-u", "admin@contoso.test", "-p", "secret");

                Assert.Contains("Source folder 'no-such-backup' doesn't exist", scratch.Out);
                Assert.Contains("Completed.", scratch.Out);
                // The target site file is unchanged character for character, yet a log file is
                // still written under Logs.
                Assert.Equal(before, File.ReadAllText(target));
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(scratch.Dir, "Logs")));
            }
        }

        [Fact]
        public void SiteThatNoServerAnswersIsLoggedAsNoAccess()
        {
            using (var scratch = new Scratch())
            {
                scratch.Run("-o", "Backup", "-s", "http://localhost/sites/missing", "-d", "backup", "-u", "admin@contoso.test", "-p", "secret", "--AuthMode", "ntlm");

                // The NTLM mode is echoed in the output, and the 404 ends the run after a single
                // request.
                Assert.Contains("Authentication mode: NTLM", scratch.Out);
                Assert.Contains("(404) Not Found", scratch.Out);
                Assert.Contains("Request counter: 1", scratch.Out);
                Assert.Contains("Completed.", scratch.Out);
                Assert.False(Directory.Exists(Path.Combine(scratch.Dir, "backup")));
            }
        }
    }
}
