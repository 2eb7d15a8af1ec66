/*
 * Instantiates one copy of each prefab named in _UI from Resources/Prefabs during Awake.
 */
using UnityEngine;

public class CreateUI : MonoBehaviour {

    public string[] _UI;
    private void Awake()
    {
        for (int i = 0; i < _UI.Length; i++)
        {
            Instantiate(Resources.Load("Prefabs/" + _UI[i]));
        }
    }
}
