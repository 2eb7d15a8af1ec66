/*
 * Exposes two process-wide static MELNOTIXEvent instances, named for per-frame and fixed-step
 * updates.
 */
using MELNOTIX;

public class GlobalEvent
{

    public static MELNOTIXEvent onUpdate = new MELNOTIXEvent();
    public static MELNOTIXEvent onFixedUpdate = new MELNOTIXEvent();
}
