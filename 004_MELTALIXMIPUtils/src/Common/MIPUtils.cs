/*
 * Resolves the management server's address and collects camera items whose hardware model contains
 * the text "MELTALIX". GetServerIP returns the configured hostname unchanged when it is a loopback
 * name or an IP literal, returns an empty string when it is null or empty, and otherwise asks DNS
 * for an address. FindMELTALIXCameras walks each top-level camera-kind item, descending through
 * children until it reaches non-folder camera items, and tests each one's parent hardware model.
 */
using System.Net;
using System.Collections.Generic;

using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;

namespace MELTALIX.MIP.Utils.Common
{
    public class MIPUtils
    {
        public static string GetServerIP()
        {
            string serverHostname = Configuration.Instance.ServerFQID.ServerId.ServerHostname;

            if (string.IsNullOrEmpty(serverHostname))
            {
                return "";
            }

            if (serverHostname.Equals("localhost", System.StringComparison.OrdinalIgnoreCase) || serverHostname == "127.0.0.1" || serverHostname == "::1")
            {
                return serverHostname;
            }

            if (IPAddress.TryParse(serverHostname, out IPAddress ip))
            {
                return serverHostname;
            }

            // This is the fallback: if the lookup throws or yields only loopback addresses, the
            // hostname itself is returned.
            string serverIp = serverHostname;

            try
            {
                var hostEntry = Dns.GetHostEntry(serverHostname);

                foreach (var address in hostEntry.AddressList)
                {
                    if (address.ToString() != "127.0.0.1" && address.ToString() != "::1")
                    {
                        serverIp = address.ToString();
                        break;
                    }
                }
            }
            catch (System.Exception) { }

            return serverIp;
        }

        public static IList<Item> FindMELTALIXCameras()
        {
            List<Item> cameras = new List<Item>();
            // The ?. returns an empty list when no camera items come back; each top-level item is
            // searched as a parent rather than tested itself.
            Configuration.Instance.GetItemsByKind(Kind.Camera)?.ForEach(camera =>
            {
                var foundCameras = FindMELTALIXCameras(camera);
                cameras.AddRange(foundCameras);
            });
            return cameras;
        }

        private static IList<Item> FindMELTALIXCameras(Item parent)
        {
            List<Item> cameras = new List<Item>();

            List<Item> children = parent?.GetChildren();
            
            if (children == null)
            {
                return cameras;
            }
            
            children.ForEach(child =>
            {
                // Only non-folder camera items are tested; anything else that has children is
                // searched recursively.
                if (child.FQID.Kind == Kind.Camera && child.FQID.FolderType == FolderType.No)
                {
                    try
                    {
                        var cameraConfig = new Camera(child.FQID);

                        // The hardware is looked up at the current site by the camera's parent
                        // path. A MIPException from either constructor skips just that camera, and
                        // the model match is case-sensitive.
                        var hardware = new Hardware(EnvironmentManager.Instance.CurrentSite.ServerId, cameraConfig.ParentItemPath);

                        if (hardware.Model.Contains("MELTALIX"))
                        {
                            cameras.Add(child);
                        }
                    }
                    catch (MIPException) { }
                }
                else if (child.HasChildren != HasChildren.No)
                {
                    var foundCameras = FindMELTALIXCameras(child);
                    cameras.AddRange(foundCameras);
                }
            });
            return cameras;
        }
    }
}
