using System;
using System.Collections;

namespace PipePumpe
{
    /// <summary>
    /// Dialog für die Daten einer Pumpe.
    /// </summary>
    public static class pxPumpeDialog
    {
        public static Hashtable PumpeDoit()
        {
            throw new NotImplementedException("pxPumpeDialog (issue 10)");
        }
    }
}
