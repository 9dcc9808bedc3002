/*
 * Empty component with only a parameterless constructor and no behaviour.
 */
using UnityEngine;

public class NewAchievementsCountNotifier : MonoBehaviour
{
    public NewAchievementsCountNotifier()
    {
    }
}
