/*
 * A sample sign-on script that logs the logon mode, one credential and one variable when it
 * starts, then logs every navigation event it receives.
 */
using System.Collections.Generic;

namespace RenriLix
{
    /// <summary>
    /// Sample sign-on script: reads a credential and a variable, and logs the events it gets.
    /// </summary>
    public class ScriptSample : SSOScript
    {
        private Log log;

        public override void eventInit(IRenriLix renriLix, Log log)
        {
            this.log = log;
            string user;
            // If the credential is missing, user stays null and the log shows empty quotes.
            renriLix.credentials.TryGetValue("UserName", out user);
            log.send("ScriptSample: logon mode {0}, credential UserName '{1}', variable Domain '{2}'",
                renriLix.getLogonMode(), user, renriLix.VMGetSingleValueVariable("Domain"));
            // The handlers use the log stored above, so it is set before they are attached.
            renriLix.EBeforeNavigate2 += onBeforeNavigate2;
            renriLix.ENavigateComplete2 += onNavigateComplete2;
            renriLix.EDocumentComplete += onDocumentComplete;
        }

        private void onBeforeNavigate2(object sender, EBeforeNavigate2EventArgs e)
        {
            log.send("ScriptSample: BeforeNavigate2 {0}", e.URL);
        }

        private void onNavigateComplete2(object sender, ENavigateComplete2EventArgs e)
        {
            log.send("ScriptSample: NavigateComplete2 {0}", e.e);
        }

        private void onDocumentComplete(object sender, EDocumentCompleteEventArgs e)
        {
            log.send("ScriptSample: DocumentComplete {0}", e.URL);
        }
    }
}
