/*
 * Unity component whose Start and Update methods have empty bodies.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WifiTransferViewModel : MonoBehaviour
{
    #region Lifecycle

    void Start()
    {

    }

    void Update()
    {

    }
    #endregion
}
