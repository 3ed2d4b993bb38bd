/*
 * Sets up a character in third-person mode; its Awake neither registers it with GameManager nor
 * locks the cursor.
 */
using UnityEngine;

public class AICharacter : Character
{
    private void Awake()
    {
        SetSubcontrollerReferences();
        Init(firstPerson: false);
    }

    public override void Init(bool firstPerson = true)
    {
        base.Init(firstPerson);
    }
}
