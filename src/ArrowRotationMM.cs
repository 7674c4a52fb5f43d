/*
 * Each frame while the 2D body is non-kinematic and moving, it turns the object toward its
 * velocity, keeping only the z and w parts of the look rotation.
 */
using UnityEngine;

public class ArrowRotationMM : MonoBehaviour {

    Rigidbody2D rigidBody;
    void Start()
    {
        rigidBody = gameObject.GetComponent<Rigidbody2D>();
    }
    void Update()
    {
        if (!rigidBody.isKinematic && rigidBody.velocity != Vector2.zero)
        {
            Quaternion rot = Quaternion.LookRotation(rigidBody.velocity, transform.TransformDirection(Vector3.up));
            transform.rotation = new Quaternion(0, 0, rot.z, rot.w);
        }
    }
}
