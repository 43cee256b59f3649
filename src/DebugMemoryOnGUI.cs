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
      
      // GetTotalMemory(true) waits for a garbage collection first and returns bytes, shown here in
      // megabytes as the SystemInfo sizes are.
      sysmemLabel.text = System.GC.GetTotalMemory(true) / (1024 * 1024) + "/" + SystemInfo.systemMemorySize + " MB";
      graphicsLabel.text = SystemInfo.graphicsMemorySize + " MB";
   }
}
