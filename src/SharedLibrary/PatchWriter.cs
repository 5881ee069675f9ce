using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace SharedLibrary
{
    public class PatchWriter
    {
        /// <summary>
        /// The world seed is the folder name, so two worlds sharing a seed share one directory.
        /// </summary>
        private string GetWorldId(ICoreAPI api)
        {
            return api?.World?.Seed.ToString();
        }

        public void CreatePatchFile(string filename, List<string> content, ICoreAPI api)
        {

            // A null api or World gives a null segment, which Path.Combine rejects. An existing
            // file is overwritten, not appended to.
            var file = Path.Combine(GamePaths.DataPath, "ModData", GetWorldId(api), filename);


            // Ensure the directory exists
            Directory.CreateDirectory(Path.GetDirectoryName(file));

            // We create a StreamWriter
            using (StreamWriter streamWriter = new StreamWriter(file))
            {
                
                // iterate the List with the foreach loop
                // and store the values in Stream Writer.
                foreach (string s in content)
                {
                    streamWriter.WriteLine(s);
                }
            }
        }
    }
}
