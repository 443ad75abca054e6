/*
 * Starts the program on a new home, opens each of the eight sub views with a `show` after every
 * one, then each toolbar window, and finally lists the open windows. It checks that every
 * controller name appeared, that no exception was printed, and that this one session created the
 * four databases and exactly one CoinFuture log file in the data folder.
 */
using System.IO;
using Xunit;

namespace Web3Tool.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartOpensEachSubViewAndToolbarWindowOnNewDatabases()
        {
            string home = ProgramRun.NewHome();
            // The `wait 3` gives the toolbar windows three seconds before `windows` prints what is
            // still open.
            string output = ProgramRun.Run(home,
                "show",
                "click ShowSubView_Action: 1", "show",
                "click ShowSubView_Action: 2", "show",
                "click ShowSubView_Action: 3", "show",
                "click ShowSubView_Action: 4", "show",
                "click ShowSubView_Action: 5", "show",
                "click ShowSubView_Action: 6", "show",
                "click ShowSubView_Action: 7", "show",
                "click ShowSubView_Action: 8", "show",
                "click ToolBarAirDrop_Action:", "click ToolBarAutoDex_Action:", "click ToolBarBatchToSingle_Action:",
                "click ToolBarBatchTransfer_Action:", "click ToolBarLPAuto_Action:", "click ToolBarSetPassword_Action:",
                "click ToolBarUpdateVersion_Action:", "wait 3",
                "windows");

            foreach (string controller in new[] { "SubViewChainController", "SubViewCreateAccountController", "SubViewImportAccountController",
                "SubViewManageAccountController", "SubViewContractManageController", "SubViewHoneyDetectionController",
                "SubViewDexManageController", "SubViewBaseContractManageController",
                "WinBatchAirDropController", "WinDexAutoSwapController", "WinBatchToSingleController", "WinBatchTranserController",
                "WinLPAutoSwapController", "WinLoginController", "WinUpdateVersionController" })
            {
                // Anything in the combined stdout and stderr counts, whether a `show` printout or
                // the `windows` listing.
                Assert.Contains(controller, output);
            }
            Assert.DoesNotContain("Exception", output);
            foreach (string db in new[] { "CoinData.db", "CoinFuture.db", "BConData.db", "ToolConData.db" })
            {
                // The database name is passed as the assertion message, so a failure names the
                // missing file.
                Assert.True(File.Exists(ProgramRun.DataPath(home, db)), db);
            }
            // the windows' gas price queries without a chain fail and are logged in the data folder's log folder
            Assert.Single(Directory.GetFiles(ProgramRun.DataPath(home, "log"), "*_CoinFuture.log"));
        }
    }
}
