/*
 * Each method returns a new array one element longer than the input, with the input's elements
 * copied into the same positions. The extra last slot keeps its default value: null for strings
 * and inner arrays, ObjectId.Null, or 0. For example, an input of length 3 yields length 4, with
 * index 3 at the default. A null input throws at InputArray.Length.
 */
using System;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;

namespace DT_LispExtension
{
    public class ReDim
    {
        public string[] ReDimToString(string[] InputArray)
        {
            string[] strReDimArray = new string[InputArray.Length + 1];
            Array.Copy(InputArray, strReDimArray, InputArray.Length);
            return strReDimArray;
        }

        public ObjectId[] ReDimToObjectId(ObjectId[] InputArray)
        {
            ObjectId[] _ReDimArray = new ObjectId[InputArray.Length + 1];
            Array.Copy(InputArray, _ReDimArray, InputArray.Length);
            return _ReDimArray;
        }

        public int[] ReDimToInt32(int[] InputArray)
        {
            int[] intReDimArray = new int[InputArray.Length + 1];
            Array.Copy(InputArray, intReDimArray, InputArray.Length);
            return intReDimArray;
        }

        /// <summary>
        /// Array.Copy copies only the inner array references, so the result shares its inner arrays
        /// with the input.
        /// </summary>
        public string[][] ReDimJaggedString(string[][] InputArray)
        {
            string[][] strReDimJaggedArray = new string[InputArray.Length + 1][];
            Array.Copy(InputArray, strReDimJaggedArray, InputArray.Length);
            return strReDimJaggedArray;
        }
    }
}
