/*
 * Editor-side registry of grid objects. It covers registering and unregistering objects, querying
 * objects at a position into a pooled list with an option for invisible ones, per-object
 * footprints refitted when dirty, clearing selection flags, scene GUI and a debug string.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IEditorGridObjectRegistry
{
    void RegisterGridObject(GridObject gridObject);
    void UnregisterGridObject(GridObject gridObject);
    int GetGridObjectsAtPos(Vector3 pos, ReferencePool<GridObject> objects, bool includeInvisibleObjects);
    GridObjectFootprint GetFootprint(GridObject gridObject);
    void RefitFootprintIfDirty(GridObject gridObject);
    void RefitAllFootprints();
    void ClearSelectedFlagForAll();
    string ToDebugString();
    void ShowSceneGUI(Vector3 mousePos_w, GridObject bestGridObjectUnderMouse);
    void RefreshCacheOnGridObjects();
    List<GridObject> GetAllGridObjects();
}
