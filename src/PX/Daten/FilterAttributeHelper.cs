using System;
using System.Reflection;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using System.Collections.Generic;
namespace PX.Daten
{
    /// <summary>
    /// Helferklasse für Filterattribute
    /// </summary>
    public static class FilterAttributeHelper
    {
        /// <summary>
        /// ermittelt alle Abfragemöglichkeiten einer Eigenschaft
        /// </summary>
        /// <param name="_pi"></param>
        /// <param name="_daten"></param>
        /// <returns></returns>
        public static List<object> FilterAttributeCollectValues(PropertyInfo _pi, PXBauteilDaten _daten)
        {
            List<object> _availableValues = new List<object>();
            foreach (PXBauteilDatenSatz item in _daten)
            {
                // Values are compared with Contains, so duplicates in the data appear only once,
                // in order of first occurrence.
                Object _incoming = _pi.GetValue(item, null);
                if (!_availableValues.Contains(_incoming))
                {
                    _availableValues.Add(_incoming);
                }
            }
            return _availableValues;
        }
        /// <summary>
        /// gibt das ausgewählte Propertyobject
        /// </summary>
        /// <param name="_pi"></param>
        /// <param name="_daten"></param>
        /// <returns></returns>
        public static Object FilterAttributeGetValue(PropertyInfo _pi, PXBauteilDaten _daten)
        {
            Object _Out = null;
            /* der Abfrage im Kommandofenster ist der Textinput durch den Abfragetext hinterlegt*/
            string _Message = "";
            Type _PropertyType = _pi.PropertyType;
            List<object> _availableValues = new List<object>();
            
            object[] _atts = _pi.GetCustomAttributes(true);
            if (_atts.Length > 0)
            {
                foreach (Object _att in _atts)
                {
                    if (_att.GetType() == typeof(FilterAttribute))
                    {
                        _availableValues = FilterAttributeCollectValues(_pi, _daten);
                        _Message = ((FilterAttribute)_att).AbfrageMessage;
                        break;
                    }
                }
            }
            // Without a FilterAttribute or without records there is nothing to choose, and the
            // answer is null as on a cancel.
            if (_availableValues.Count == 0)
            {
                return _Out;
            }
            PromptKeywordOptions _pk = new PromptKeywordOptions(_Message);
            
            _pk.AppendKeywordsToMessage = true;
            foreach (Object _value in _availableValues)
            {
                _pk.Keywords.Add(Convert.ToString(_value));
            }
            // The first collected value becomes the default answer.
            _pk.Keywords.Default = _pk.Keywords[0].GlobalName;
            Autodesk.AutoCAD.EditorInput.Editor _ed = Application.DocumentManager.MdiActiveDocument.Editor;

            PromptResult _pr = _ed.GetKeywords(_pk);
            if (_pr.Status == PromptStatus.OK)
            {
                // Returns null when the user cancels or the prompt does not end with OK.
                _Out = ConvertTo(_pr.StringResult,_PropertyType);
            }

            return _Out;
        }
        /// <summary>
        /// konvertiert einen String in einen benötigten Objekt-Typ
        /// </summary>
        /// <param name="_value"></param>
        /// <param name="_ToType"></param>
        /// <returns></returns>
        public static Object ConvertTo(string _value, Type _ToType)
        {
            Object _Out = _value;
            // Only double, int and string are supported; any other property type throws.
            if (_ToType == typeof(Double))
            {
                 // Parsing uses the current culture, so the keyword text must match its decimal
                 // separator.
                 _Out = Convert.ToDouble(_value);
            }
            else if (_ToType == typeof(Int32))
            {
                 _Out = Convert.ToInt32(_value);
            }else if (_ToType == typeof(String))
            {
                _Out = _value;
            }else
            {
                throw new NotImplementedException("Keine Konvertierung für Typ "+_ToType.Name +" implementiert!");
            }
            return _Out;
        }
    }
}
