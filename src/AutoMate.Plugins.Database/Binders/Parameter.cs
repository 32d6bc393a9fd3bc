/*
 * Holds one stored-procedure parameter as editable text and flags. Every setter stores its value
 * and then raises PropertyChanged with the property's name, so a bound editor refreshes. Direction
 * and DataType keep the AML words, and _Direction and _DataType parse those words into the Actions
 * enums each time they are read.
 */
using System.ComponentModel;
using AutoMate.Utilities.UI.Attributes;

namespace AutoMate.Plugins.Database.Binders.Database
{
    /// <summary>
    /// A stored procedure's parameter, one child object of the step.
    /// </summary>
    public class Parameter : INotifyPropertyChanged
    {
        private string _Name;
        private string _Value;
        private string _DirectionWord;
        private string _DataTypeWord;
        /// <summary>
        /// Size, Numeric and Precision are kept as text and are not parsed or checked here.
        /// </summary>
        private string _Size;
        private string _Numeric;
        private string _Precision;
        private string _ResultVariable;
        private bool _Signed;
        private bool _Null;
        private bool _LongBinary;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get { return _Name; } set { _Name = value; RaisePropertyChanged("Name"); } }
        public string Value { get { return _Value; } set { _Value = value; RaisePropertyChanged("Value"); } }
        /// <summary>
        /// The direction's AML word
        /// </summary>
        public string Direction { get { return _DirectionWord; } set { _DirectionWord = value; RaisePropertyChanged("Direction"); } }
        /// <summary>
        /// The data type's AML word
        /// </summary>
        public string DataType { get { return _DataTypeWord; } set { _DataTypeWord = value; RaisePropertyChanged("DataType"); } }
        public string Size { get { return _Size; } set { _Size = value; RaisePropertyChanged("Size"); } }
        public string Numeric { get { return _Numeric; } set { _Numeric = value; RaisePropertyChanged("Numeric"); } }
        public string Precision { get { return _Precision; } set { _Precision = value; RaisePropertyChanged("Precision"); } }
        public string ResultVariable { get { return _ResultVariable; } set { _ResultVariable = value; RaisePropertyChanged("ResultVariable"); } }
        public bool Signed { get { return _Signed; } set { _Signed = value; RaisePropertyChanged("Signed"); } }
        public bool Null { get { return _Null; } set { _Null = value; RaisePropertyChanged("Null"); } }
        public bool LongBinary { get { return _LongBinary; } set { _LongBinary = value; RaisePropertyChanged("LongBinary"); } }

        /// <summary>
        /// This value is computed on every read and raises no change event of its own. A bound
        /// editor hears only "Direction" when the word changes.
        /// </summary>
        public Actions.Direction _Direction
        {
            get
            {
                // The result of TryParse is ignored, so an empty or unknown word yields whatever
                // value TryParse assigns to its out parameter.
                EnumMarkupAttribute.TryParse(Direction, out Actions.Direction direction);
                return direction;
            }
        }

        public Actions.DataType _DataType
        {
            get
            {
                // The same rule holds here as for _Direction: the parse outcome is not checked.
                EnumMarkupAttribute.TryParse(DataType, out Actions.DataType dataType);
                return dataType;
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
