/*
 * Handles an animal's trigger contacts. Entering an Obstacle kills it once, stops its tweens and
 * ends the game. Entering a Scorer reports a point. Leaving a NearMiss box while alive, before
 * game over, counts a near miss.
 */
using UnityEngine;
using DG.Tweening;

public class Ball : MonoBehaviour
{
    bool isDead;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Obstacle" && !isDead)
        {
            isDead = true;
            transform.DOKill();
            GameController.instance.MakeGameOver();
        }
        else if (other.gameObject.tag == "Scorer")
        {
            GameController.instance.ReportScore();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "NearMiss" && !isDead && !GameController.instance.isGameOver)
        {
            GameController.instance.NearMiss();
        }
    }

    public void Revive()
    {
        isDead = false;
    }
}
