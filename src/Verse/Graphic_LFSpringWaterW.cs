/*
 * Declares a separate graphic class that adds nothing, inheriting everything from
 * Graphic_LFSpringWater.
 */
namespace Verse;

public class Graphic_LFSpringWaterW : Graphic_LFSpringWater
{
}
