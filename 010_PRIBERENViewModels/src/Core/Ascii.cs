/*
 * Reads the static asciiMap: reports whether it has entries, and looks up a code as a new
 * Vertex3Array.
 */
using DalreLor;
using System.Text;


namespace PRIBEREN.ViewModels.Core
{
    public partial class Ascii
    {
        public static bool gdx_asci_lst_is_init()
        {
            return asciiMap.Count > 0;
        }

        public static Vertex3Array get_ascii_from_map(int ascii)
        {
            if (asciiMap.ContainsKey(ascii))
            {
                return new Vertex3Array(asciiMap[ascii]);
            }

            // Codes absent from the map return null, so callers must check.
            return null;
        }
    }
}
