/*
 * Panel that polls the main loop every frame and closes itself as soon as CloseInGameImageMessage
 * reports true.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class InGameImageMessagePanel : BaseMenuPanel
    {
        public override void OnEnterPanel()
        {
            base.OnEnterPanel();
        }

        private void Update()
        {
            if(MainLoop.Instance.CloseInGameImageMessage())
            {
                ClosePanel();
            }
        }
    }
}
