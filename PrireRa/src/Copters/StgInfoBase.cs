/*
 * Supplies the Index shared by BCU and ESC records. Unlike their other properties, its setter
 * assigns the field directly instead of calling Set.
 */
namespace PrireRa.Copters
{
    public abstract class StgInfoBase : PrireRa.EHObservableObject
    {
        private short _Index = 0;
        public short Index { 
            get 
            { 
                return _Index; 
            } 
            set 
            { 
                _Index = value; 
            } 
        }
    }
}
