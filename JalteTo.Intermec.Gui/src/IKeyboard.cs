/*
 * Disposable keyboard source that raises OnKeyEvent, passing a KeyEvent to handlers.
 */
using System;
using JalteTo.Intermec.Gui.Events;

namespace JalteTo.Intermec.Gui
{
    public delegate void OnKeyEventDelegate(KeyEvent evt);
    
    public interface IKeyboard :IDisposable
    {
        event OnKeyEventDelegate OnKeyEvent;
    }  
}
