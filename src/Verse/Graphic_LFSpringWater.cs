/*
 * Plays a looping animation from the collection's sub-graphics, driven by game ticks. Each
 * DrawWorker call picks the frame for the current tick, changing every 16 ticks, and draws it flat
 * at the given location.
 */
using UnityEngine;

namespace Verse;

public class Graphic_LFSpringWater : Graphic_Collection
{
    private const int TicksPerFrameChange = 16;

    /// <summary>
    /// Each read picks a random sub-graphic, so two reads may give different materials.
    /// </summary>
    public override Material MatSingle => subGraphics[Rand.Range(0, subGraphics.Length)].MatSingle;

    public override void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
    {
        if (thingDef == null)
        {
            return;
        }

        if (subGraphics == null)
        {
            Log.ErrorOnce(
                $"Graphic_LFAnimation has no subgraphics {thingDef}", 358773633);
            return;
        }

        var ticksGame = Find.TickManager.TicksGame;
        var frameCounter = ticksGame / TicksPerFrameChange;
        // Example: 5 sub-graphics at tick 100 give 100 / 16 = 6, then 6 % 5 = 1.
        var frame = frameCounter % subGraphics.Length;
        // The C# remainder keeps the sign of the dividend, so a negative tick count would give a
        // negative frame. That case falls back to frame 0.
        if (frame < 0 || frame >= subGraphics.Length)
        {
            Log.ErrorOnce(
                $"Animation drawing out of range: {frame}", 7453436);
            frame = 0;
        }

        var graphic = subGraphics[frame];
        var one = new Vector3(1f, 1f, 1f);
        Matrix4x4 matrix;
        matrix = default;
        // Identity rotation and unit scale mean rot and extraRotation never change the drawn
        // frame.
        matrix.SetTRS(loc, Quaternion.identity, one);
        Graphics.DrawMesh(MeshPool.plane10, matrix, graphic.MatSingle, 0);
    }

    public override string ToString()
    {
        return $"LFAnimation(subGraphic[0]={subGraphics[0]}, count={subGraphics.Length})";
    }
}
