using UnityEngine;

public class DebugMemoryOnGUI : MonoBehaviour
{
   public float updateFrequency = 1f;
   public bool  run;
   public UILabel	sysmemLabel;
   public UILabel	graphicsLabel;
   private float	timePassed;
   
   
   void Update(){
      if(!run){
         return;
      }
      timePassed += Time.deltaTime;
      if(timePassed < updateFrequency){
         return;
      }
      timePassed = 0f;
      
      // GetTotalMemory(true) waits for a garbage collection first and returns bytes. The
      // SystemInfo sizes are in megabytes.
      sysmemLabel.text = System.GC.GetTotalMemory(true) + "/" + SystemInfo.systemMemorySize + " MB";
      graphicsLabel.text = SystemInfo.graphicsMemorySize + " MB";
   }
}
