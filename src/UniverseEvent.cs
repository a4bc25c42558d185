//----------------------------------------------------------------------------------------
// UniverseEvent.cs
//----------------------------------------------------------------------------------------

using System;
using UnityEngine;
using Random = System.Random;
using Object = UnityEngine.Object;


public class UniverseEvent: UniverseBehaviour
{
    public delegate void Handler( Object source, Object evtId );
    /// <summary>
    /// The instance Trigger passes this id to handlers, while TriggerWithId replaces it with the
    /// caller's id.
    /// </summary>
    public Object evtId = null;
    
    /// <summary>
    /// Handlers live in a fixed array of this many slots, and empty slots are null.
    /// </summary>
    private const int MAX_HANDLERS = 8;
    private Handler[] handlers;
    
    private void Awake()
    {
        // TryAddHandler may run before Awake and allocate the array first, so it is only created
        // here when missing to keep those handlers.
        if (this.handlers == null)
        {
            this.handlers = new Handler[ MAX_HANDLERS ];
        }
    }
    

    public static void TriggerWithId( UniverseEvent evt, Object evtId, MonoBehaviour source, string eventName = "[unknown]" )
    {
        if (evt != null) evt.TriggerWithId( source, evtId );
    }

    public static void Trigger( UniverseEvent evt, MonoBehaviour source, string eventName = "[unknown]" )
    {
        if (evt != null) evt.Trigger( source );
    }


    /// <summary>
    /// Stores the handler in the first empty slot; when all eight slots are taken it is silently
    /// ignored, and the same handler can occupy several slots.
    /// </summary>
    public void TryAddHandler( Handler handler )
    {
        if (this.handlers == null)
        {
            this.handlers = new Handler[ MAX_HANDLERS ];
        }

        for (int i = 0; i < MAX_HANDLERS; ++i)
        {
            if (this.handlers[i] == null)
            {
                this.handlers[i] = handler;
                break;
            }
        }
    }
    
    /// <summary>
    /// Clears every slot whose delegate equals the given one, not only the first.
    /// </summary>
    public void RemoveHandler( Handler handler )
    {
        for (int i = 0; i < MAX_HANDLERS; ++i)
        {
            if (this.handlers[i] == handler)
            {
                this.handlers[i] = null;
            }
        }
    }
    
    public void RemoveAllHandlersOnBehaviour( MonoBehaviour behaviour )
    {
        for (int i = 0; i < MAX_HANDLERS; ++i)
        {
            // Matches on the delegate's target, so every handler bound to a method of that
            // behaviour is cleared.
            if ((this.handlers[i] != null) && ((this.handlers[i].Target as MonoBehaviour) == behaviour))
            {
                this.handlers[i] = null;
            }
        }
    }

    private void TriggerWithId( Object source, Object evtId )
    {
        for (int i = 0; i < MAX_HANDLERS; ++i)
        {
            if (this.handlers[i] != null)
            {
                // Handlers whose target Unity object has been destroyed are cleared instead of
                // called, which frees their slot for later additions.
                if (ObjectUtils.IsDestroyed( this.handlers[i].Target as Object ))
                {
                    this.handlers[i] = null;
                    continue;
                }

                this.handlers[i].Invoke( source, evtId );
            }
        }
    }
    
    
    private void Trigger( Object source )
    {
        for (int i = 0; i < MAX_HANDLERS; ++i)
        {
            if (this.handlers[i] != null)
            {
                if (ObjectUtils.IsDestroyed( this.handlers[i].Target as Object ))
                {
                    this.handlers[i] = null;
                    continue;
                }

                this.handlers[i].Invoke( source, this.evtId );
            }
        }
    }
    
    
    [Button]
    private void TestTrigger()
    {
        // Fires the event through the static wrapper, with this object as the source.
        Trigger( this, this, "TestTrigger" );
    }


    [RuntimeInfo]
    private string DebugInfo()
    {
        string s = "";
        if (this.handlers == null)
        {
            s = "handlers == null";
        }
        else
        {
            for (int i = 0; i < MAX_HANDLERS; ++i)
            {
                var handler = this.handlers[i];
                // Builds one line per slot, showing the declaring type and method name, or null
                // for an empty slot.
                s = $"{s}\n - {i} : {(handler == null ? "null" : handler.Method.DeclaringType.Name)}.{(handler == null ? "" : handler.Method.Name)}";
            }
        }
        
        return s;
    }
}
