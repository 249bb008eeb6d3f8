/*
 * Exposes the inherited ClosePanel through a public Close method.
 */
using UnityEngine;
using Balancity;

namespace Balancity
{
    public class StartScreenPanel : BaseMenuPanel
    {
        public void Close()
        {
            ClosePanel();
        }
    }
}
