/*
 * Keeps a stack of open menu panels, with the last entry of a linked list as the visible top, and
 * runs each open, close and transition as a coroutine that waits on the panel's enter or exit
 * animation. Opening pushes the panel, lifts its canvas above the previous top and then animates.
 * Closing animates first and only then removes that same panel. Public calls only start
 * coroutines, so several can run at once, and a lower panel is closed by waiting until it becomes
 * the top. Panel prefabs are instantiated once and the instance is reused, and the Escape key is
 * routed to the top panel's back handling.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class BaseMenuManager : MonoSingleton<BaseMenuManager> {

        /// <summary>
        /// Read in Start from ProgressionManager; GetAudioByType uses it, so button sounds rely on
        /// Start having run.
        /// </summary>
        GlobalConfig m_gc = null;

        [SerializeField]
        private BaseMenuPanel m_defaultPanel;

        [SerializeField]
        private Button m_defaultBackButton;

        public void PlayButtonSound(eButtonType type)
        {
            //can't show current panel because at some points of the animation the current panel has already closed            
            AudioClip clip = GetAudioByType(type);
            MonoSingleton<AudioManager>.Instance.PlayClip2d(clip);
        }

        /// <summary>
        /// Open panels in opening order; Last is the top that CurrentPanel returns, and an empty
        /// list means no panel is open.
        /// </summary>
        private LinkedList<BaseMenuPanel> m_currentPanels = new LinkedList<BaseMenuPanel>();
        /// <summary>
        /// Maps each prefab to its single instance, so opening the same prefab again reuses and
        /// reopens that instance instead of creating another.
        /// </summary>
        private Dictionary<GameObject, BaseMenuPanel> m_panelPrefabsDictionary = new Dictionary<GameObject, BaseMenuPanel>();

        public BaseMenuPanel CurrentPanel {
            get {
                if (m_currentPanels.Count == 0) {
                    return null;
                }
                return m_currentPanels.Last.Value;
            }
        }

        /// <summary>
        /// OnStart runs before m_gc is fetched and before child panels are hidden, so a subclass
        /// override can't use m_gc yet.
        /// </summary>
        protected void Start () {
            OnStart();
            m_gc = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig();
            // Every child panel starts inactive; only the default panel is then opened, which
            // activates it through OnEnterPanel.
            BaseMenuPanel[] panels = GetComponentsInChildren<BaseMenuPanel>();
            foreach (BaseMenuPanel panel in panels)
            {
                panel.gameObject.SetActive(false);
            }

            if (m_defaultPanel != null) {
                StartCoroutine(OpenPanelCoroutine(m_defaultPanel));
            }
        }

        public void OpenPanelPrefab(GameObject panelPrefab) {
                BaseMenuPanel panel = InstantiatePanelPrefab(panelPrefab);
                if (panel != null){
                    OpenPanel(panel);
                }
            
        }

        public void TransitionToPanelInPrefab(GameObject panelPrefab) {
            BaseMenuPanel panel = InstantiatePanelPrefab(panelPrefab);
            if (panel != null){
                TransitionToPanel(panel);
            }
        }

        public void TransitionToPanel(BaseMenuPanel panel) {
            StartCoroutine(TransitionToPanelCoroutine(panel));
        }

        public void CloseAllPanels() {
            StartCoroutine(CloseAllPanelsCoroutine());
        }

        public void CloseCurrentPanel() {
            StartCoroutine(CloseCurrentPanelCoroutine());
        }

        /// <summary>
        /// A panel below the top isn't closed directly; it is closed once it has become the top,
        /// for example after the panels above it have closed.
        /// </summary>
        public void ClosePanel(BaseMenuPanel panel) {
            if (CurrentPanel != panel) {
                StartCoroutine(WaitForClosePanelCoroutine(panel));
            } else {
                CloseCurrentPanel();
            }
        }

        public void OpenPanel(BaseMenuPanel panel) {
            if (panel == null) {
                return;
            }
            StartCoroutine(OpenPanelCoroutine(panel));
        }

        protected virtual void OnOpenPanel(BaseMenuPanel panel) { }
        protected virtual void OnClosePanel(BaseMenuPanel panel) { }
        protected virtual void OnCloseAllPanels() { }
        protected virtual void OnStart() { }
        protected virtual void OnBaseMenuUpdate() {}
        ////
        /*
        ** COROUTINES
        */
        ////
        private IEnumerator WaitForClosePanelCoroutine(BaseMenuPanel panel) {
            // Always waits at least one frame, then checks once per frame; the call after the loop
            // then finds the panel on top and closes it.
            do
            {
                yield return null;
            }while(CurrentPanel != panel);
            ClosePanel(panel);
        }

        private IEnumerator TransitionToPanelCoroutine(BaseMenuPanel panel) {
            // The old panel's exit animation finishes before the new panel's enter animation
            // starts; with no panel open, the close step does nothing.
            yield return CloseCurrentPanelCoroutine();
            yield return OpenPanelCoroutine(panel);
        }

        private IEnumerator CloseAllPanelsCoroutine() {
            // Closes one panel at a time, each after its own exit animation, until the stack is
            // empty.
            while (CurrentPanel != null) {
                yield return CloseCurrentPanelCoroutine();
            }
        }

        private IEnumerator CloseCurrentPanelCoroutine() {
            BaseMenuPanel panel = CurrentPanel;
            if (panel != null) {
                // The panel stays on the stack during its exit animation; a panel opened or closed
                // meanwhile may change the top, so the animated panel itself is closed and removed.
                yield return panel.ExitTransitionCoroutine();
                OnClosePanel(panel);
                panel.OnExitPanel();
                m_currentPanels.Remove(panel);
                // Fires only when this close emptied the stack.
                if (CurrentPanel == null) {
                    OnCloseAllPanels();
                }
            }
        }

        private IEnumerator OpenPanelCoroutine(BaseMenuPanel panel) {
            if (panel != null) {
                // Example: the top canvas has sorting order 5; a new panel with order 2 gets 6,
                // while one already at 10 keeps 10, so it draws above the panel beneath. With no
                // panel open the base is 0, giving at least 1.
                int currentSortingOrder = 0;
                if (CurrentPanel) {
                    Canvas canvas = CurrentPanel.GetComponent<Canvas> ();
                    currentSortingOrder = canvas.sortingOrder;
                }
                // Pushed before OnEnterPanel and OnOpenPanel, so CurrentPanel already returns this
                // panel inside them, and the panel counts as open while its enter animation plays.
                m_currentPanels.AddLast(panel);
                Canvas panelCanvas = panel.GetComponent<Canvas>();
                panelCanvas.sortingOrder = System.Math.Max(currentSortingOrder + 1, panelCanvas.sortingOrder);
                panel.OnEnterPanel();
                OnOpenPanel(panel);
                yield return panel.EnterTransitionCoroutine();
            }
        }
        
        protected void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                OnBackButtonPressed();
            }
            OnBaseMenuUpdate();
        }

        /// <summary>
        /// The top panel handles back first; the default back button is pressed only when no panel
        /// is open and that button is active, enabled and interactable.
        /// </summary>
        private void OnBackButtonPressed()
        {
            if (CurrentPanel != null)
            {
                CurrentPanel.OnBackButtonPressed();
            }
            else if (m_defaultBackButton != null && m_defaultBackButton.isActiveAndEnabled &&
                m_defaultBackButton.interactable)
            {
                m_defaultBackButton.onClick.Invoke();
            }
        }

        private AudioClip GetAudioByType(eButtonType type)
        {
            AudioClip[] audios = new AudioClip[0];

            switch (type)
            {
                case eButtonType.Menu:
                    audios = m_gc.GetUIReferences().m_buttonMenuSound;
                    break;
                case eButtonType.Retry:
                    audios = m_gc.GetUIReferences().m_buttonRetrySound;
                    break;
                case eButtonType.Option:
                    audios = m_gc.GetUIReferences().m_buttonOptionSound;
                    break;
            }

            // Random.Range with ints excludes the upper bound, so with three clips the index is 0,
            // 1 or 2.
            int audioIndex = Random.Range(0, audios.Length);
            return audios[audioIndex];
        }

        public BaseMenuPanel InstantiatePanelPrefab(GameObject panelPrefab) {
            BaseMenuPanel panel;
            // A prefab seen before returns its cached instance without instantiating again.
            if (!m_panelPrefabsDictionary.TryGetValue(panelPrefab, out panel)) {
                GameObject instantiatedPanel = GameObject.Instantiate(panelPrefab);
                if (instantiatedPanel == null) {
                    return null;
                }
                panel = instantiatedPanel.GetComponent<BaseMenuPanel>();
                // If the instance has no BaseMenuPanel, null is returned and nothing is cached, so
                // a later call with the same prefab instantiates again.
                if (panel == null) {
                    return null;
                }
                m_panelPrefabsDictionary.Add(panelPrefab, panel);
            }
            return panel;
        }
    }
}
