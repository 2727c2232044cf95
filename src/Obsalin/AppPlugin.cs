/*
 * Wraps an account and its two forms behind IPlugin2, so a host can name, show, start, stop and
 * reset the plugin. The working form is built first because the template form takes it as an
 * argument.
 */
using System;
using System.Threading.Tasks;

namespace Obsalin
{
    public class AppPlugin : IPlugin2
    {
        public readonly Account Account;
        public readonly FrmAutoscout24Lu FrmPlugin;

        public readonly FrmTemplate FrmTemplate;
        public AppPlugin(Account account, dynamic frmMenu)
        {
            this.Account = account;

            FrmPlugin = new FrmAutoscout24Lu(account, frmMenu);
            
            FrmTemplate = new FrmTemplate(account, frmMenu, FrmPlugin);
            

        }

        public string Name()
        {
            // The name is the account code and id joined by a separator decoded at call time.
            return Account.Code + Module1.XorDecode("✱", 1663969052) + Account.Id;
        }
        public FrmTemplate PluginForm() => FrmTemplate;
       
        /// <summary>
        /// Because the method is async, an exception from the form's Start is placed on the
        /// returned task rather than thrown directly.
        /// </summary>
        public async Task Start()
        {
            try
            {
                FrmPlugin.Start();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Stopping closes the working form, not the template form that PluginForm returns.
        /// </summary>
        public void Stop()
        {
            FrmPlugin.Close();
        }

        public void ResetCount()
        {
            FrmPlugin.ResetCount();
        }
    }
}
