// Stand-in for the game's Main module: the game's logic is not here, each component logs that it started.
using UnityEngine;

public class LogicApp : MonoBehaviour
{
    void Start() { Debug.Log("LogicApp started"); }
}

public class XWeUIRoot : MonoBehaviour
{
    void Start() { Debug.Log("XWeUIRoot started on " + gameObject.name); }
}

public class HUDRoot : MonoBehaviour
{
    void Start() { Debug.Log("HUDRoot started on " + gameObject.name); }
}
