using System;

namespace PX.Daten
{
    /// <summary>
    /// Markiert eine Eigenschaft als Teil des Blocknamens; Position bestimmt die Reihenfolge der Teile.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BlockNameAttribute : Attribute
    {
        public BlockNameAttribute(int position) { Position = position; }
        public int Position { get; private set; }
    }

    /// <summary>
    /// Position des Lisp-Arguments, aus dem die Eigenschaft gefüllt wird.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class LispParameterPositionAttribute : Attribute
    {
        public LispParameterPositionAttribute(int position) { Position = position; }
        public int Position { get; private set; }
    }

    /// <summary>
    /// Eigenschaft, nach der die Bauteildaten gefiltert werden. AbfrageMessage ist der Text der Abfrage,
    /// wenn der Wert fehlt; CanOverwriteByJig erlaubt dem Jig, den Wert vom gefangenen Bauteil zu übernehmen.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FilterAttribute : Attribute
    {
        public FilterAttribute(int position, string abfrageMessage, bool canOverwriteByJig)
        {
            Position = position;
            AbfrageMessage = abfrageMessage;
            CanOverwriteByJig = canOverwriteByJig;
        }
        public int Position { get; private set; }
        public string AbfrageMessage { get; private set; }
        public bool CanOverwriteByJig { get; private set; }
    }

    /// <summary>
    /// Ordnet eine Eigenschaft einem Block-Attribut zu; der Tag kommt aus den Einstellungen (ATTRIBUTE).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UseForAttributAttribute : Attribute
    {
        public enum UseForAttributName
        {
            AttributPos, Benennung, AttributDN1, AttributDN2, Attributs1, Attributs2, AttributDA1, AttributDA2, Norm,
            AttributLänge1, AttributLänge2, AttributPN, AttributHersteller, AttributWerkStoff, AttributBestellNr,
            AttributGewicht, AttributFrei1
        }
        public UseForAttributAttribute(UseForAttributName name) { Name = name; }
        public UseForAttributName Name { get; private set; }
    }

    /// <summary>
    /// Kennzeichnet einen Richtungsvektor des Bauteils.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Vector : Attribute
    {
        public enum VectorFor { LineLine_X, LineLine_Y, LineLine_Z, Line_X, Line_Y, Line_Z, Block_X, Block_Y, Block_Z }
        public Vector(VectorFor vectorFor) { }
    }

    /// <summary>
    /// Kennzeichnet einen Punkt des Bauteils.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class Position : Attribute
    {
        public enum PositionFor { LineLinePosition, BasePoint }
        public Position(PositionFor positionFor) { }
    }
}
