/*
 * Runs queued animation steps one after another. Each step receives Play as its completion
 * callback, so the next step starts only when the previous one calls it back. The optional finish
 * callback fires once the queue is empty, and at once if Play is called on an empty queue.
 */
using System.Collections;
using UnityEngine;

public class AnimationQueue
{
    Queue aniQueue;
    AniFinished allAniFinished;


    public AnimationQueue(AniFinished fn = null)
    {
        aniQueue = new Queue();
        allAniFinished = fn;
    }

    public void Play()
    {
        if (aniQueue.Count > 0)
        {
            Debug.Log("Finished One Ani");
            Animate fn = aniQueue.Dequeue() as Animate;
            fn(Play);
        }
        else
        {
            Debug.Log("All ani finished");
            if (allAniFinished != null) allAniFinished();
        }
    }

    /// <summary>
    /// Returns the queue itself so several Add calls can be chained before Play.
    /// </summary>
    public AnimationQueue Add(Animate fn)
    {
        aniQueue.Enqueue(fn);
        return this;
    }

    AnimationQueue Parallel(Animate fn)
    {
        return this;
    }

}
