using UnityEngine;

// A Dynamic PopupList using IMGUI
public class Popup
{
  private static int popupListHash = "PopupList".GetHashCode();
    
public static bool List (Rect position, ref bool showList, ref int listEntry, string[] listContent)
{
  int controlID = GUIUtility.GetControlID (popupListHash, FocusType.Passive);
  bool done = false;
  switch (Event.current.GetTypeForControl(controlID))
  {
    case EventType.MouseDown:
    {
      if (position.Contains(Event.current.mousePosition)){
        GUIUtility.hotControl = controlID;
        showList = true;
      }
      break;
  }

  case EventType.MouseUp:
  {

    if (showList)
    {
      done = true;
    }
    break;
  }
}

// Display the current entry from the list
GUI.Label(position, listContent[listEntry]);

//if the list should be showed
if (showList)
{
    Rect listRect = new Rect(position.x, position.y, position.width, (position.height + 20) * listContent.Length);
    GUI.Box(listRect, "");
    listEntry = GUI.SelectionGrid(listRect, listEntry, listContent, 1);
}


// If we had a selection, return true and the new entry
if (done)
{
    showList = false;
}
return done;

}



}
