/*
 * Declares an empty singleton component with no members of its own.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class IOSReplayKitController : SingletonBehaviour<IOSReplayKitController>
{

}
