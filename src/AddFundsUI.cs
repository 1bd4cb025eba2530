using UnityEngine;

// The "buy coins" panel referenced by CTSMenuSheet.AddFunds.
public class AddFundsUI : MonoBehaviour {
}
