using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class StarController : MonoBehaviour
{
    static List<GameObject> stars = new List<GameObject>();
    static Collider lastCollector;

    public static void ResetStars()
    {
        stars.Clear();
    }

    public static void AddStar(GameObject star)
    {
        stars.Add(star);
    }

    void OnTriggerEnter(Collider other)
    {
        // one star an animal: the next star slides in while this animal may still touch it
        if (other == lastCollector)
        {
            return;
        }

        lastCollector = other;
        GameController.instance.AddStars(1);
        stars.Remove(gameObject);
        Destroy(gameObject);

        foreach (GameObject star in stars)
        {
            star.transform.DOMoveX(star.transform.position.x - 0.75f, 0.1f);
        }
    }
}
