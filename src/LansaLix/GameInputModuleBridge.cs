using UnityEngine;
using UnityEngine.EventSystems;
// This is a basic bridge for our IInput at the EventSystem level to allow us to inject whatever we want.
//   The internals don't use the standard Old/New input system---they use CoreInput---so we supply a BaseInput
//   instead, which our CoreInput should be having the information by now.
namespace LansaLix
{
    public class GameInputModuleBridge : BaseInput
    {
        protected override void Start()
        {
            BaseInputModule inputModule = GetComponent<BaseInputModule>();
            if(inputModule != null)
            {
                // After this override the event system reads its input from this component rather
                // than from Unity's standard input.
                inputModule.inputOverride = this;
            }

            StandaloneInputModule standalone = inputModule as  StandaloneInputModule;
            if(standalone != null)
            {
                // The second value is seconds per repeat; 10 actions per second gives 0.1.
                CoreInput.repeatRate = new CoreInput.RepeatRate( standalone.repeatDelay, 1.0f/standalone.inputActionsPerSecond);
            }
        }
        
        public override bool mousePresent
        {
            get
            {
                return AppManager.PlatformServices.SupportsFeature(PlatformFeature.MouseAndKeyboard);
            }
        }
    }
}
