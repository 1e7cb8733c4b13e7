/*
 * Abstract screen cover: HideScreen and ShowScreen each report completion through their callback.
 */
using System;

using UnityEngine;

namespace Temple.SceneLoader
{
    public abstract class SceneTransitionBase : MonoBehaviour
    {
        public abstract void HideScreen(Action onHideFinished, bool immediately = false);
        public abstract void ShowScreen(Action onShowFinished);
    }
}
