/*
 * Holds a static handle to the menu and passes subscription calls through to it, so other scripts
 * never need a direct reference to Menu. When it starts it shows the menu after a short wait, and
 * Escape switches the menu between shown and hidden using Menu.m_Showing.
 */
using System;
using System.Collections;
using UnityEngine;

namespace torvavan.headshot.Game
{
    public class MenuManager : MonoBehaviour
    {
        public Menu m_Menu;

        public static MenuManager instance { get; private set; }

        void Start()
        {
            // Code that reads instance before this Start has run gets null.
            instance = this;

            StartCoroutine(ShowMenuInNextFrame());
        }

        public Action OnHide(Action onHide)
        {
            return m_Menu.OnHide(onHide);
        }

        public Action OnShow(Action onShow)
        {
            return m_Menu.OnShow(onShow);
        }

        public Action OnUpdate(Action onUpdate)
        {
            return m_Menu.OnUpdate(onUpdate);
        }

        private IEnumerator ShowMenuInNextFrame()
        {
            // Waits until after the next physics step before showing the menu, rather than showing
            // it inside Start.
            yield return new WaitForFixedUpdate();
            m_Menu.ShowMenu();
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (m_Menu.m_Showing)
                {
                    m_Menu.HideMenu();
                }
                else
                {
                    m_Menu.ShowMenu();
                }
            }
        }
    }
}
