using Autodesk.AutoCAD.DatabaseServices;

namespace DT_LispExtension
{
    /// <summary>
    /// Counts the inserts of one block name directly inside one block table record (the parent).
    /// The first insert found creates the counter, so Anzahl starts at 1.
    /// </summary>
    public class Bcounter
    {
        public Bcounter(ObjectId ownerId, string parentName, string blockName)
        {
            ParentName = parentName;
            Anzahl = 1;
        }

        public string ParentName { get; private set; }
        public int Anzahl { get; private set; }

        public void CountAdd()
        {
            Anzahl++;
        }
    }
}
