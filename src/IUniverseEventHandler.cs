using UnityEngine;

/// <summary>
/// Interface for an event handler in the game.
/// </summary>
public interface IUniverseEventHandler {
  /// <summary>
  /// Handles a game event, with a reference to the object that triggered it.
  /// </summary>
  /// <param name="source">The game object that triggered the event.</param>
  /// <param name="evtId">The event ID.</param>
  void Handle(Object source, Object evtId);

  /// <summary>
  /// Delegates events to another event handler.
  /// </summary>
  /// <param name="target">The target event handler.</param>
  void DelegateEventsTo(IUniverseEventHandler target);
}
