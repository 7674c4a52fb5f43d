/*
 * Declares an empty singleton component with no members of its own.
 */
using UnityEngine;



public class GameCenterController : SingletonBehaviour<GameCenterController>
{
	
}
