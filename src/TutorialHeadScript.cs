/*
 * Sits on an enemy's head collider. When an Arrow touches it and the parent is tagged Enemy, it
 * reports a standard headshot to the parent TutorialEnemy. It also pops up the parent's
 * headshotText child, scaling it from zero to full over half a second, then hiding it.
 */
using UnityEngine;

public class TutorialHeadScript : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.tag == "Arrow" && transform.parent.tag == "Enemy") {
            transform.parent.GetComponent<TutorialEnemy>().HeadShotEnemy(gameObject.GetComponent<Rigidbody2D>(), ArrowType.Standard);
            StartCoroutine(_Anim());
        }
    }

    private System.Collections.IEnumerator _Anim()
    {
        GameObject text = transform.parent.Find("headshotText").gameObject;
        text.SetActive(true);
        text.transform.localScale = new Vector3(0, 0, 0);
        LeanTween.scale(text, new Vector3(1f, 1f, 1f), 0.5f).setEaseOutBack();

        yield return new WaitForSeconds(0.5f);

        text.SetActive(false);
    }
}
