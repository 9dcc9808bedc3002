/*
 * At Awake, collects every Animation under this object, including inactive ones, together with the
 * Graphics beneath it. Each Update then marks those graphics dirty while their Animation plays, so
 * the UI redraws the animated values.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LegacyAnimationSupport : MonoBehaviour
{
    public class AnimatedGraphic
    {
        public Animation animation;
        public Graphic[] graphics;

        public AnimatedGraphic(Animation animation, Graphic[] graphics)
        {
            this.animation = animation;
            this.graphics = graphics;
        }
    }

    private List<AnimatedGraphic> m_AnimatedGraphics = new List<AnimatedGraphic>();

    void Awake()
    {
        Animation[] animations =  GetComponentsInChildren<Animation>(true);
        foreach (var anim in animations)
        {
            // An Animation with no Graphic beneath it is skipped.
            Graphic[] graphics = anim.GetComponentsInChildren<Graphic>(true);
            if (graphics.Length > 0)
                m_AnimatedGraphics.Add(new AnimatedGraphic(anim, graphics));
        }

        if (m_AnimatedGraphics.Count == 0)
        {
            Debug.LogWarning(
                "LegacyAnimationUI couldn't find any Legacy Animated UI components in hierarchy object",
                gameObject);
            // With nothing to track, the component disables itself so Update no longer runs.
            enabled = false;
            return;
        }
    }

    void Update()
    {
        // Make sure UI updates itself when animation is playing
        foreach (var animGraphic in m_AnimatedGraphics)
        {
            if (animGraphic.animation.isPlaying)
            {
                foreach (var graphic in animGraphic.graphics)
                {
                    graphic.SetAllDirty();
                }
            }
        }
    }
}
