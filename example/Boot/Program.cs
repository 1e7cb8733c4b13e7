using UnityEngine;

// The boot scene's host: placeholder until the boot path is in the build.
EngineHost.RunFrames(1);
Debug.Log("Boot host ready");
