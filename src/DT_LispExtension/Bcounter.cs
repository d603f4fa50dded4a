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
            OwnerId = ownerId;
            ParentName = parentName;
            BlockName = blockName;
            Anzahl = 1;
        }

        public ObjectId OwnerId { get; private set; }
        public string ParentName { get; private set; }
        public string BlockName { get; private set; }
        public int Anzahl { get; private set; }

        public void CountAdd()
        {
            Anzahl++;
        }
    }
}
