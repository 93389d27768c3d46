// Stand-in for the board maker's SD card driver (GHI.IO.Storage.SDCard): the card is the folder SD
// in the working directory, and a missing folder is an empty slot.
using System.IO;

namespace GHI.IO.Storage
{
    public class SDCard
    {
        public void Mount()
        {
            if (!Directory.Exists("SD"))
                throw new IOException("No SD card: the folder SD does not exist");
        }

        public void Unmount()
        {
        }
    }
}
