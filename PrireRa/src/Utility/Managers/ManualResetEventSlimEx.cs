using System.Threading;

namespace PrireRa.Utility.Managers
{
    /// <summary>
    /// A reset event that also carries the value the signalling side hands to the waiting side.
    /// </summary>
    public class ManualResetEventSlimEx : ManualResetEventSlim
    {
        public ManualResetEventSlimEx(bool initialState)
            : base(initialState)
        {
        }

        public object UserContext { get; set; }
    }
}
