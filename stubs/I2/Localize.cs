// Stand-in for the I2 Localization package: the Localize component, which names the term a
// label shows. It holds the term only; it does not write the label's text.
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        private string mTerm;

        public string Term
        {
            get
            {
                return mTerm;
            }
            set
            {
                mTerm = value;
            }
        }
    }
}
