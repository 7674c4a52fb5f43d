/*
 * Tells TrainingManager a body shot happened whenever a collider tagged Arrow enters this trigger.
 */
using UnityEngine;

public class BodyScriptTraining : MonoBehaviour 
{
	void OnTriggerEnter2D(Collider2D coll)
    {
        if(coll.gameObject.tag == "Arrow")
        {
            TrainingManager.instance.BodyShot();
        }
    }
}
