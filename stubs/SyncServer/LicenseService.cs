// Stand-in for the licence server: it answers every licence request with a refusal (Status 0 and
// a message), so no licence is ever granted.
using System;
using BackgroundProcessor;

namespace SyncServer
{
    public class LicenseService : MarshalByRefObject, SharedLicTypes.IFileSynchronizationService
    {
        public const string EncryptKey = "YOUR_LICENSE_SERVER_KEY";

        public string GetLicense(string ClientCode)
        {
            clsStringCode Request = new clsStringCode(ClientCode, EncryptKey);
            Console.WriteLine("License request from node " + Request.GetInt64("NodeID") + " - refused");

            clsStringCode Response = new clsStringCode("", EncryptKey);
            Response.AddField("Status", false);
            Response.AddField("NodeID", Request.GetInt64("NodeID"));
            Response.AddField("msg", "No license is available for this node");
            return Response.Encode();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
