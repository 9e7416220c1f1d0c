/*
 * Keeps one static map from integer character codes to vertex arrays, shared by all callers, and
 * answers lookups with newly built arrays.
 */
using DalreLor;
using System.Collections.Generic;
using System.Text;
using PRIBEREN.Model;

namespace PRIBEREN.ViewModels.GdxFolder
{
    public partial class Ascii
    {
        public static Dictionary<int, Vertex3Array> asciiMap = new Dictionary<int, Vertex3Array>();
        public static Vertex3Array get_ascii_from_map(int ascii)
        {
            if (asciiMap.ContainsKey(ascii))
            {
                // Callers get a new Vertex3Array built from the stored entry, not the stored
                // instance.
                return new Vertex3Array(asciiMap[ascii]);
            }
            // Codes with no entry give null.
            return null;
        }
        public static bool gdx_asci_lst_is_init()
        {
            // A single entry is enough to count as initialised.
            return asciiMap.Count > 0;
        }
    }
}
