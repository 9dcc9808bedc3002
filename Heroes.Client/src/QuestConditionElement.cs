using Heroes.Common.Balance.Quests;

using UnityEngine;

public class QuestConditionElement : MonoBehaviour
{
    public QuestConditionElement()
    {
    }

    /// <summary>
    /// Set by QuestElement for each condition row it creates.
    /// </summary>
    public QuestCondition QuestCondition { get; set; }

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
