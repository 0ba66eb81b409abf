using System;
using System.Net.Http;
using System.Text;
using Aardvark.Base;
using Newtonsoft.Json.Linq;
using VolumeBrowser;

namespace Velvilio.BellaRel
{
    /// <summary>
    /// The part of the project-server synchronisation that the settings page calls (SelectVolume
    /// saves the project while sharing); Synchronization.cs (issue 9) brings the rest.
    /// </summary>
    public static partial class Synchronization
    {
        /// <summary>
        /// Sends the project to POST {server}/{key}/update as {path: "home/&lt;user&gt;/&lt;file&gt;",
        /// content, userId}; a failure is logged.
        /// </summary>
        public static void saveProject(VolumeViewer.BellaRel bellaRel, string localProjectPath, Project project)
        {
            try
            {
                var body = new JObject
                {
                    ["path"] = "home/" + bellaRel.user + "/" + System.IO.Path.GetFileName(localProjectPath),
                    ["content"] = ProjectModule.serialize(project),
                    ["userId"] = bellaRel.user
                };
                using (var client = new HttpClient())
                using (var content = new StringContent(body.ToString(), Encoding.UTF8, "application/json"))
                    client.PostAsync(bellaRel.connection + "/" + bellaRel.session + "/update", content).Result.EnsureSuccessStatusCode();
            }
            catch (Exception e)
            {
                Log.Warn("could not save project to server: {0}", e);
            }
        }
    }
}
