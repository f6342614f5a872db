/*
 * Holds one InitializeSettingModel and one PrintSettingModel for the rest of the program to share,
 * and sends a POST to the /invalidate endpoint through the shared RestAPI instance, passing the
 * resulting status to a callback.
 */
using System;
using System.Net;
using PrintTool.Utilities;
using PrintTool.Properties;
using System.Windows;
using System.Security.Cryptography;
using System.Web;

namespace PrintTool.Models
{
    public class MainModel
    {
        private InitializeSettingModel _InitializeSettingModel = new InitializeSettingModel();

        public InitializeSettingModel InitializeSettingModel { get { return this._InitializeSettingModel; } set { this._InitializeSettingModel = value; } }

        private PrintSettingModel _PrintSettingModel = new PrintSettingModel();
        public PrintSettingModel PrintSettingModel { get { return this._PrintSettingModel; } set { this._PrintSettingModel = value; } }

        /// <summary>
        /// 認証解除
        /// </summary>
        /// <param name="completed"></param>
        public void Invalidate(Action<HttpStatusCode> completed)
        {
            try
            {
                // No body or response model is passed, and if the call throws WebException the
                // callback is never run, so callers get no signal on a network failure.
                HttpStatusCode status = RestAPI.Instance.Post("/invalidate", null, null);

                if (completed != null)
                    completed(status);
            }
            catch (WebException)
            {
            }
        }
    }
}
