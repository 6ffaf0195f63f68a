/*
 * Places missing spring things on spring terrain and finds spring cells where a pawn can relax. It
 * also throws vapor motes and turns fertile soil around deep water into salted ground. The
 * spawn-check and 8-cell passes spawn any absent LF_HotSpring or LF_Spring thing on matching
 * terrain, then call RefreshScoreAdjacent9Cell. That method keeps the shared static list
 * LF_SpringWater.edgeData in step with the bitmasks from GetWaterEdgeScoreAt. Both cell finders
 * pick roofed or unroofed cells from rain and outdoor enjoyability, find the closest passable
 * region with a valid cell within 300, then pick a random nearby region and a random valid cell in
 * it. DoSaltDamage walks the square that GetRectCells yields around a deep-water center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;
using Verse.AI;
using static Verse.DamageWorker;
using static Verse.DamageWorker.DamageResult;
using static UnityEngine.Random;
using static UnityEngine.Mathf;
using Verse.Sound;
using RimWorld.Planet;

namespace LostForest
{
   /// <summary>
   /// Every member is static; apart from map terrain and spawned things, the only state written
   /// here is LF_SpringWater.edgeData, so callers share that list across calls and maps.
   /// </summary>
   public static class LF_TerrainUtility
    {
        /// <summary>
        /// 检查地图上的所有水地形，如果发现丢失对应的热泉或温泉 object，就补充生成。
        /// 这个方法通常在地图生成后用于补偿缺失的地形物体（例如载入或生成时出错丢失）。
        /// </summary>
        public static void SpecificSpawnCheck(Map map)
        {
            // 清空静态水景边缘数据缓存
            LF_SpringWater.edgeData.Clear();
            // 筛选出地图上所有地形为热泉或温泉的单元格
            IEnumerable<IntVec3> cells = map.AllCells.Where(x => x.GetTerrain(map) == LFDefOf.LFTerr_HotSpring || x.GetTerrain(map) == LFDefOf.LFTerr_Spring);
            // Where is lazy, so each cell's terrain is tested as the loop reaches it, and AllCells
            // is walked once per call, making the cost grow with map area.
            if (cells != null)
            {
                // 遍历每个符合条件的单元格
                foreach (IntVec3 intVec3 in cells)
                {
                    // 获取该单元格的地形
                    TerrainDef terrainDef = intVec3.GetTerrain(map);
                    // Terrain is read again here so the branch matches the filter; the
                    // FirstOrDefault check below means a cell that already holds a thing of the
                    // right def gets nothing new, so repeated calls do not stack duplicates.
                    if (terrainDef == LFDefOf.LFTerr_HotSpring)
                    {
                        // 检查该单元格是否已经有热泉对象
                        Thing thing = intVec3.GetThingList(map).FirstOrDefault(x => x.def == LFDefOf.LF_HotSpring);
                        if (thing == null)
                        {
                            // 如果没有，就在该点补充生成一个热泉建筑
                            Thing thing1 = ThingMaker.MakeThing(LFDefOf.LF_HotSpring);
                            // Spawning happens while the lazy query is being enumerated, but the
                            // filter reads only terrain, which spawning a thing does not change.
                            GenSpawn.Spawn(thing1, intVec3, map);
                        }
                    }
                    else if (terrainDef == LFDefOf.LFTerr_Spring)
                    {
                        // 检查该单元格是否已经有温泉对象
                        Thing thing = intVec3.GetThingList(map).FirstOrDefault(x => x.def == LFDefOf.LF_Spring);
                        if (thing == null)
                        {
                            // 如果没有，就在该点补充生成一个温泉建筑
                            Thing thing1 = ThingMaker.MakeThing(LFDefOf.LF_Spring);
                            GenSpawn.Spawn(thing1, intVec3, map);
                        }
                    }
                    // 刷新该单元格最近九宫格内的水景边缘数据
                    RefreshScoreAdjacent9Cell(intVec3, map);
                }
            }
        }

        /// <summary>
        /// 尝试在 root 附近的小范围内找到适合使用热泉的单元格。
        /// 会优先考虑适合当前温度或室内/室外状态的区域，然后做 region 随机化搜索。
        /// 如果找不到合适单元格，将返回 root 并返回 false。
        /// </summary>
        public static bool TryFindHotSpringCell(IntVec3 root, Pawn searcher, out IntVec3 result)
        {
            // 下雨或当前并不是适合外出享受的时间段，则只在室内找热泉
            bool outdoor = !(searcher.Map.weatherManager.RainRate > 0.1f) && JoyUtility.EnjoyableOutsideNow(searcher, null);

            // Example: with a rain rate of 0.2, outdoor is false whatever the pawn's joy state, so
            // only roofed cells qualify; with a rate of 0.1 or less, the choice rests on
            // EnjoyableOutsideNow.
            if (!outdoor) // 在室内搜索
            {
                // 定义一个单元格验证器：
                // - 单元格必须是有屋顶（在室内）
                // - 并且单元格上有一个热泉对象，其 reservation 可以被 searcher 占用且可到达
                // - 并且该单元格温度在舒适温度范围内（< 舒适温度上限，> 舒适温度下限 - 10）
                Predicate<IntVec3> cellValidator = (IntVec3 c) => c.Roofed(searcher.Map) && c.GetThingList(searcher.Map).Any((Thing x)=> x.def == LFDefOf.LF_HotSpring && searcher.CanReserveAndReach(x,PathEndMode.OnCell, Danger.None)) && c.GetTemperature(searcher.Map) < searcher.GetStatValue(StatDefOf.ComfyTemperatureMax) && c.GetTemperature(searcher.Map) > searcher.GetStatValue(StatDefOf.ComfyTemperatureMin) - 10;

                // The validator window is open on both ends. Example: with ComfyTemperatureMax 26
                // and ComfyTemperatureMin 16, a cell qualifies only when 6 < temperature < 26,
                // plus the roof and reachable-spring tests.
                Predicate<Region> enterCondition = delegate (Region r) // 进入区域的条件：区域不能全是禁用区，且能在区域中找到满足 cellValidator 的单元格
                {
                    // This probes random cells of the region with the full validator, so
                    // reservation, reach and temperature checks can run many times for each region
                    // visited.
                    return !r.IsForbiddenEntirely(searcher) && RCellFinder.TryFindRandomCellInRegionUnforbidden(r, searcher, cellValidator, out IntVec3 unused);
                };
                // The walk may cross any danger, yet the validator still demands the spring be
                // reachable with Danger.None, so a region can be traversed while its spring is
                // rejected.
                TraverseParms traverseParms = TraverseParms.For(searcher, Danger.Deadly);      // 遍历参数：危险程度较高也允许
                // 在 300 个区域范围内寻找最近的符合 enterCondition 的区域（RegionType.Set_Passable）
                if (!CellFinder.TryFindClosestRegionWith(root.GetRegion(searcher.Map, RegionType.Set_Passable), traverseParms, enterCondition, 300, out Region foundReg))
                {
                    // 没有找到就退回原位置并返回 false
                    result = root;
                    // On failure result is set to root only so the out parameter is assigned;
                    // callers must branch on the returned bool, not on result.
                    return false;
                }
                // 随机再挑一个附近区域用于生成具体单元格
                Region region = CellFinder.RandomRegionNear(foundReg, 14, traverseParms, enterCondition, searcher, RegionType.Set_Passable);
                // 在该区域中尝试找到一个满足 cellValidator 的不被禁用的具体单元格
                return RCellFinder.TryFindRandomCellInRegionUnforbidden(region, searcher, cellValidator, out result);

            }
            else // 对室外的搜索
            {
                // 单元格验证器：室外单元格必须有热泉对象并可达，且温度适合
                Predicate<IntVec3> cellValidator = (IntVec3 c) => !c.Roofed(searcher.Map) && c.GetThingList(searcher.Map).Any((Thing x) => x.def == LFDefOf.LF_HotSpring && searcher.CanReserveAndReach(x, PathEndMode.OnCell, Danger.None)) && c.GetTemperature(searcher.Map) < searcher.GetStatValue(StatDefOf.ComfyTemperatureMax) && c.GetTemperature(searcher.Map) > searcher.GetStatValue(StatDefOf.ComfyTemperatureMin) - 10;
                // The outdoor check is the indoor one with the roof test inverted; the temperature
                // window is identical.
                Predicate<Region> enterCondition = delegate (Region r) // 进入区域的条件：区域不能全是禁用区，且能在区域中找到满足 cellValidator 的单元格
                {
                    return !r.IsForbiddenEntirely(searcher) && RCellFinder.TryFindRandomCellInRegionUnforbidden(r, searcher, cellValidator, out IntVec3 unused);
                };
                TraverseParms traverseParms = TraverseParms.For(searcher, Danger.Deadly);  // 遍历参数：危险程度较高也允许
                // 在 300 个区域范围内寻找最近的符合 enterCondition 的区域（RegionType.Set_Passable）
                if (!CellFinder.TryFindClosestRegionWith(root.GetRegion(searcher.Map, RegionType.Set_Passable), traverseParms, enterCondition, 300, out Region foundReg))
                {
                    // 如果第一轮没有找到，再用一次不限室内室外的验证器尝试搜索
                    Predicate<IntVec3> cellValidator2 = (IntVec3 c) => c.GetThingList(searcher.Map).Any((Thing x) => x.def == LFDefOf.LF_HotSpring && searcher.CanReserveAndReach(x, PathEndMode.OnCell, Danger.None)) && c.GetTemperature(searcher.Map) < searcher.GetStatValue(StatDefOf.ComfyTemperatureMax) && c.GetTemperature(searcher.Map) > searcher.GetStatValue(StatDefOf.ComfyTemperatureMin) - 10;
                    Predicate<Region> enterCondition2 = delegate (Region r) // 进入区域的条件：区域不能全是禁用区，且能在区域中找到满足 cellValidator2 的单元格
                    {
                        return !r.IsForbiddenEntirely(searcher) && RCellFinder.TryFindRandomCellInRegionUnforbidden(r, searcher, cellValidator2, out IntVec3 unused2);
                    };
                    // The fallback keeps the spring, reach and temperature tests but drops the
                    // roof test, so when no unroofed spring fits, a roofed one can still be
                    // chosen. The indoor branch has no such second pass.
                    TraverseParms traverseParms2 = TraverseParms.For(searcher, Danger.Deadly);
                    if (!CellFinder.TryFindClosestRegionWith(root.GetRegion(searcher.Map, RegionType.Set_Passable), traverseParms2, enterCondition2, 300, out Region foundReg2))
                    {
                        // 两次都失败则返回原位并返回 false
                        result = root;
                        // Both searches failed: no qualifying spring exists within 300 regions of
                        // root.
                        return false;
                    }
                    Region region2 = CellFinder.RandomRegionNear(foundReg2, 14, traverseParms2, enterCondition2, searcher, RegionType.Set_Passable);
                    return RCellFinder.TryFindRandomCellInRegionUnforbidden(region2, searcher, cellValidator2, out result);
                }
                Region region = CellFinder.RandomRegionNear(foundReg, 14, traverseParms, enterCondition, searcher, RegionType.Set_Passable);
                // Reached only when the unroofed search succeeded, so the fallback validator is
                // never built in that case.
                return RCellFinder.TryFindRandomCellInRegionUnforbidden(region, searcher, cellValidator, out result);
            }

        }
        /// <summary>
        /// 与前述方法类似，但查找的是温泉（Spring）的候选位置。
        /// 温度区间整体上移，并要求温度高于 0。
        /// </summary>
        public static bool TryFindSpringCell(IntVec3 root, Pawn searcher, out IntVec3 result)
        {
            // Same indoor/outdoor rule as the hot-spring finder: a rain rate above 0.1 forces a
            // roofed search.
            bool outdoor = !(searcher.Map.weatherManager.RainRate > 0.1f) && JoyUtility.EnjoyableOutsideNow(searcher, null);

            if (!outdoor) // 在室内搜索
            {
                // The spring window is shifted up. Example: with ComfyTemperatureMax 26 and
                // ComfyTemperatureMin 16 it accepts 31 < temperature < 51. The extra > 0 test only
                // bites when ComfyTemperatureMin is below -15, since otherwise Min + 15 is already
                // at least 0.
                Predicate<IntVec3> cellValidator = (IntVec3 c) => c.Roofed(searcher.Map) && c.GetThingList(searcher.Map).Any((Thing x) => x.def == LFDefOf.LF_Spring && searcher.CanReserveAndReach(x, PathEndMode.OnCell, Danger.None)) && c.GetTemperature(searcher.Map) < searcher.GetStatValue(StatDefOf.ComfyTemperatureMax) + 25 && c.GetTemperature(searcher.Map) > searcher.GetStatValue(StatDefOf.ComfyTemperatureMin) + 15 && c.GetTemperature(searcher.Map) > 0f;
                Predicate<Region> enterCondition = delegate (Region r) // 进入区域的条件：区域不能全是禁用区，且能在区域中找到满足 cellValidator 的单元格
                {
                    return !r.IsForbiddenEntirely(searcher) && RCellFinder.TryFindRandomCellInRegionUnforbidden(r, searcher, cellValidator, out IntVec3 unused);
                };
                TraverseParms traverseParms = TraverseParms.For(searcher, Danger.Deadly);
                // Failure leaves result at root and returns false, as in the hot-spring finder.
                if (!CellFinder.TryFindClosestRegionWith(root.GetRegion(searcher.Map, RegionType.Set_Passable), traverseParms, enterCondition, 300, out Region foundReg))
                {
                    result = root;
                    return false;
                }
                // As above, the cell is drawn from a random region near the closest hit, so
                // results vary between calls.
                Region region = CellFinder.RandomRegionNear(foundReg, 14, traverseParms, enterCondition, searcher, RegionType.Set_Passable);
                return RCellFinder.TryFindRandomCellInRegionUnforbidden(region, searcher, cellValidator, out result);

            }
            else                 // 在室外搜索
            {
                // Unroofed variant of the spring validator with the same shifted temperature
                // window.
                Predicate<IntVec3> cellValidator = (IntVec3 c) => !c.Roofed(searcher.Map) && c.GetThingList(searcher.Map).Any((Thing x) => x.def == LFDefOf.LF_Spring && searcher.CanReserveAndReach(x, PathEndMode.OnCell, Danger.None)) && c.GetTemperature(searcher.Map) < searcher.GetStatValue(StatDefOf.ComfyTemperatureMax) + 25 && c.GetTemperature(searcher.Map) > searcher.GetStatValue(StatDefOf.ComfyTemperatureMin) + 15 && c.GetTemperature(searcher.Map) > 0f;
                Predicate<Region> enterCondition = delegate (Region r) // 进入区域的条件：区域不能全是禁用区，且能在区域中找到满足 cellValidator 的单元格
                {
                    return !r.IsForbiddenEntirely(searcher) && RCellFinder.TryFindRandomCellInRegionUnforbidden(r, searcher, cellValidator, out IntVec3 unused);
                };
                TraverseParms traverseParms = TraverseParms.For(searcher, Danger.Deadly);
                if (!CellFinder.TryFindClosestRegionWith(root.GetRegion(searcher.Map, RegionType.Set_Passable), traverseParms, enterCondition, 300, out Region foundReg))
                {
                    // 备用验证器
                    Predicate<IntVec3> cellValidator2 = (IntVec3 c) => c.GetThingList(searcher.Map).Any((Thing x) => x.def == LFDefOf.LF_Spring && searcher.CanReserveAndReach(x, PathEndMode.OnCell, Danger.None)) && c.GetTemperature(searcher.Map) < searcher.GetStatValue(StatDefOf.ComfyTemperatureMax) + 25 && c.GetTemperature(searcher.Map) > searcher.GetStatValue(StatDefOf.ComfyTemperatureMin) + 15 && c.GetTemperature(searcher.Map) > 0f;
                    Predicate<Region> enterCondition2 = delegate (Region r) // 进入区域的条件：区域不能全是禁用区，且能在区域中找到满足 cellValidator2 的单元格
                    {
                        return !r.IsForbiddenEntirely(searcher) && RCellFinder.TryFindRandomCellInRegionUnforbidden(r, searcher, cellValidator2, out IntVec3 unused2);
                    };
                    TraverseParms traverseParms2 = TraverseParms.For(searcher, Danger.Deadly);
                    // Second search from the same root region with the relaxed validator; it still
                    // honors the 300-region limit.
                    if (!CellFinder.TryFindClosestRegionWith(root.GetRegion(searcher.Map, RegionType.Set_Passable), traverseParms2, enterCondition2, 300, out Region foundReg2))
                    {
                        result = root;
                        return false;
                    }
                    Region region2 = CellFinder.RandomRegionNear(foundReg2, 14, traverseParms2, enterCondition2, searcher, RegionType.Set_Passable);
                    // The fallback's random pick uses the relaxed validator too, so the cell it
                    // returns may be roofed.
                    return RCellFinder.TryFindRandomCellInRegionUnforbidden(region2, searcher, cellValidator2, out result);
                }
                Region region = CellFinder.RandomRegionNear(foundReg, 14, traverseParms, enterCondition, searcher, RegionType.Set_Passable);
                // Only reached when the unroofed search found a region.
                return RCellFinder.TryFindRandomCellInRegionUnforbidden(region, searcher, cellValidator, out result);
            }

        }
        /// <summary>
        /// 在指定地图坐标生成一段蒸汽（烟雾）动画，用于温泉的冒气效果。
        /// 会检查绘制开关（ShouldSpawnMotesAt）和地图粒子数量是否饱和，避免过量生成导致卡顿。
        /// </summary>
        public static void LFMoteMaker_ThrowVapor(Vector3 loc, Map map, float size)
        {
            // 如果当前视角/图层不允许绘制 mote 或地图饱和则跳过
            if (!loc.ShouldSpawnMotesAt(map) || map.moteCounter.SaturatedLowPriority)
            {
                return;
            }
            // The mote reuses the core smoke def and is cast to MoteThrown because the velocity
            // and rotation setup below needs that type.
            MoteThrown mote = (MoteThrown)ThingMaker.MakeThing(RimWorld.ThingDefOf.Mote_Smoke);
            // 随机缩放、旋转和初始速度，形成自然的蒸汽效果
            mote.Scale = Rand.Range(1.5f, 2.5f) * size;
            mote.rotationRate = Rand.Range(-30f, 30f);
            // Subtracting (-0.2, 0, 0.2) moves the mote 0.2 toward +x and 0.2 toward -z from loc.
            mote.exactPosition = loc - new Vector3(-0.2f, 0f, 0.2f);
            // The first argument is the travel angle in degrees and the second the speed, so each
            // puff drifts at a slightly different heading.
            mote.SetVelocity(Rand.Range(-20, 30), Rand.Range(0.3f, 0.5f));
            // Spawning uses the cell containing loc as the spawn position.
            GenSpawn.Spawn(mote, loc.ToIntVec3(), map);
        }
        /// <summary>
        /// 计算给定格子的“水边分数”（8 方向的位掩）。
        /// 如果该格子自身可通行、不是桥面也不是热泉，且相邻格子存在热泉地形，则对应位为 1。
        /// 位分配（相对于该格子）：
        /// 1: NorthWest, 2: North, 4: NorthEast, 8: West, 16: East, 32: SouthWest, 64: South, 128: SouthEast。
        /// </summary>
        public static uint GetWaterEdgeScoreAt(IntVec3 cell, Map map)
        {
            // 边界检查：不在地图范围内直接返回 0
            if (!cell.InBounds(map))
            {
                // Out-of-bounds cells score 0, so the refresh below treats them like cells with no
                // water edge.
                return 0u;
            }
            // 中心格子必须是非障碍、不是桥面，并且不是热泉格子本身
            if (cell.Impassable(map) == false && !map.terrainGrid.TerrainAt(cell).defName.Contains("Bridge") && map.terrainGrid.TerrainAt(cell) != LFDefOf.LFTerr_HotSpring)
            {
                // 计算各相邻格坐标
                IntVec3 northWest = cell + IntVec3.NorthWest;
                IntVec3 north = cell + IntVec3.North;
                IntVec3 northEast = cell + IntVec3.NorthEast;
                IntVec3 west = cell + IntVec3.West;
                IntVec3 east = cell + IntVec3.East;
                IntVec3 southWest = cell + IntVec3.SouthWest;
                IntVec3 south = cell + IntVec3.South;
                IntVec3 southEast = cell + IntVec3.SouthEast;
                // 分数位数：位掩变量
                uint score = 0u;
                // 逐方向检查是否为热泉地形，若是则置位；边界或非热泉地形则保持 0
                if (northWest.InBounds(map))
                {
                    // A neighbor counts only if it is both hot-spring terrain and passable; an
                    // impassable hot-spring cell leaves its bit clear.
                    if (northWest.Impassable(map) == false && map.terrainGrid.TerrainAt(northWest) == LFDefOf.LFTerr_HotSpring)
                    {
                        score |= 1u;
                    }
                }
                if (north.InBounds(map))
                {
                    if (north.Impassable(map) == false && map.terrainGrid.TerrainAt(north) == LFDefOf.LFTerr_HotSpring)
                    {
                        // Example: hot spring directly north and directly east gives 2 | 16 = 18;
                        // surrounded on all eight sides gives 255.
                        score |= 2u;
                    }
                }
                if (northEast.InBounds(map))
                {
                    if (northEast.Impassable(map) == false && map.terrainGrid.TerrainAt(northEast) == LFDefOf.LFTerr_HotSpring)
                    {
                        score |= 4u;
                    }
                }
                if (west.InBounds(map))
                {
                    if (west.Impassable(map) == false && map.terrainGrid.TerrainAt(west) == LFDefOf.LFTerr_HotSpring)
                    {
                        score |= 8u;
                    }
                }
                if (east.InBounds(map))
                {
                    if (east.Impassable(map) == false && map.terrainGrid.TerrainAt(east) == LFDefOf.LFTerr_HotSpring)
                    {
                        score |= 16u;
                    }
                }
                if (southWest.InBounds(map))
                {
                    if (southWest.Impassable(map) == false && map.terrainGrid.TerrainAt(southWest) == LFDefOf.LFTerr_HotSpring)
                    {
                        score |= 32u;
                    }
                }
                if (south.InBounds(map))
                {
                    if (south.Impassable(map) == false && map.terrainGrid.TerrainAt(south) == LFDefOf.LFTerr_HotSpring)
                    {
                        score |= 64u;
                    }
                }
                if (southEast.InBounds(map))
                {
                    if (southEast.Impassable(map) == false && map.terrainGrid.TerrainAt(southEast) == LFDefOf.LFTerr_HotSpring)
                    {
                        score |= 128u;
                    }
                }
                // The result always fits in 0–255; 0 means no qualifying hot-spring neighbor.
                return score;
            }
            // 中心格子不满足条件时返回 0
            return 0u;
        }

        /// <summary>
        /// 刷新以指定格子为中心的 9 格（越界格子除外）范围内的水边数据缓存。
        /// 会把计算出的 waterEdgeScore 写入 LF_SpringWater.edgeData；
        /// 如果计算结果为 0，会删除对应格子的缓存条目。
        /// </summary>
        public static void RefreshScoreAdjacent9Cell(IntVec3 cell, Map map)
        {
            // The center is checked first so out-of-bounds cells never reach the list lookups.
            if (!cell.InBounds(map)) return;

            // 先计算并存储中心格子（如果有结果）
            uint waterEdgeScore = GetWaterEdgeScoreAt(cell, map);
            if (waterEdgeScore != 0u)
            {
                // Lookups are linear scans of the whole list, so each refresh costs about nine
                // scans; updating in place keeps at most one entry per cell.
                LFWaterEdgeData lFWaterEdgeData = LF_SpringWater.edgeData.FirstOrDefault((LFWaterEdgeData x) => x.intVec3 == cell);
                if (lFWaterEdgeData != null)
                {
                    // An existing entry keeps its Scanned flag and only has its score replaced;
                    // new entries below start with Scanned false.
                    lFWaterEdgeData.Score = waterEdgeScore;
                }
                else
                {
                    LF_SpringWater.edgeData.Add(new LFWaterEdgeData
                    {
                        intVec3 = cell,
                        Score = waterEdgeScore,
                        Scanned = false
                    });
                }
            }
            else // 没有结果则删除该格子的缓存项
            {
                // A zero score removes the entry, so the list holds only cells that currently
                // border hot-spring terrain.
                LFWaterEdgeData lFWaterEdgeData = LF_SpringWater.edgeData.FirstOrDefault((LFWaterEdgeData x)=> x.intVec3 == cell);
                if (lFWaterEdgeData != null)
                    LF_SpringWater.edgeData.Remove(lFWaterEdgeData);
            }
            // 遍历 AdjacentCellsNeighborsGetter 返回的 8 个相邻格
            IEnumerable<IntVec3> intVec3s = DijkstraUtility.AdjacentCellsNeighborsGetter(cell, map).Where(x=> x.InBounds(map));
            if (intVec3s != null)
            {
                foreach (IntVec3 pos in intVec3s)
                {
                    // The same update-or-add-or-remove rule as the center is applied to each
                    // neighbor, so terrain changes at cell are reflected on both sides of the
                    // edge.
                    waterEdgeScore = GetWaterEdgeScoreAt(pos, map);
                    if (waterEdgeScore != 0u)
                    {
                        LFWaterEdgeData lFWaterEdgeData = LF_SpringWater.edgeData.FirstOrDefault((LFWaterEdgeData x) => x.intVec3 == pos);
                        if (lFWaterEdgeData != null)
                        {
                            lFWaterEdgeData.Score = waterEdgeScore;
                        }
                        else
                        {
                            LF_SpringWater.edgeData.Add(new LFWaterEdgeData
                            {
                                intVec3 = pos,
                                Score = waterEdgeScore,
                                Scanned = false
                            });
                        }
                    }
                    else // 没有结果则删除该格子的缓存项
                    {
                        LFWaterEdgeData lFWaterEdgeData = LF_SpringWater.edgeData.FirstOrDefault((LFWaterEdgeData x) => x.intVec3 == pos);
                        if (lFWaterEdgeData != null)
                            LF_SpringWater.edgeData.Remove(lFWaterEdgeData);
                    }
                }
            }
        }

        /// <summary>
        /// 将某格子的 8 邻域若包含温泉/热泉地形，则在这些格子上补充生成对应的建筑对象（防止地形有水而对象缺失）。
        /// 最后调用 RefreshScoreAdjacent9Cell 更新缓存数据。
        /// </summary>
        public static void AffectAdjacent8Cell(IntVec3 cell, Map map)
        {
            // Only neighbors of cell are scanned for spring terrain; the center cell itself gets
            // no spawn check here.
            IEnumerable<IntVec3> intVec3s = DijkstraUtility.AdjacentCellsNeighborsGetter(cell, map).Where(x => x.InBounds(map) && (
            x.GetTerrain(map) == LFDefOf.LFTerr_HotSpring || x.GetTerrain(map) == LFDefOf.LFTerr_Spring));
            if (intVec3s != null)
            {
                foreach (IntVec3 intVec3 in intVec3s)
                {
                    TerrainDef terrainDef = intVec3.GetTerrain(map);
                    if (terrainDef == LFDefOf.LFTerr_HotSpring)
                    {
                        Thing thing = intVec3.GetThingList(map).FirstOrDefault(x => x.def == LFDefOf.LF_HotSpring);
                        // As in SpecificSpawnCheck, an existing thing of the matching def blocks a
                        // second spawn.
                        if (thing == null)
                        {
                            Thing thing1 = ThingMaker.MakeThing(LFDefOf.LF_HotSpring);
                            GenSpawn.Spawn(thing1, intVec3, map);
                        }
                    }
                    else if (terrainDef == LFDefOf.LFTerr_Spring)
                    {
                        Thing thing = intVec3.GetThingList(map).FirstOrDefault(x => x.def == LFDefOf.LF_Spring);
                        if (thing == null)
                        {
                            Thing thing1 = ThingMaker.MakeThing(LFDefOf.LF_Spring);
                            GenSpawn.Spawn(thing1, intVec3, map);
                        }
                    }
                }
                // The cache refresh runs once after all spawns, covering cell and its neighbors in
                // one pass.
                RefreshScoreAdjacent9Cell(cell, map);
            }
        }
        /// <summary>
        /// 返回以 center 为中心的矩形区域（边长 2*radius+1）内所有在地图内的格子。
        /// 使用迭代器（返回 IEnumerable，中间用 yield return）。
        /// </summary>
        public static IEnumerable<IntVec3> GetRectCells(IntVec3 center, Map map, int radius)                       
        {
            // A radius of 0 or less yields just the center, if it is on the map.
            if (radius > 0)
            {
                int left = center.x - radius;
                int right = center.x + radius;
                int bottom = center.z - radius;
                int top = center.z + radius;
                // Example: radius 2 around (10, 0, 10) covers x 8–12 and z 8–12, 25 cells, minus
                // any off the map; every yielded cell has y 0.
                for (int i = left; i <= right; i++)
                {
                    for (int j = bottom; j <= top; j++)
                    {
                        IntVec3 cell = new IntVec3(i, 0, j);
                        // Bounds are checked per cell as the iterator is consumed, so a square
                        // near the map edge is simply clipped.
                        if (cell.InBounds(map))
                        {
                            yield return cell;
                        }
                    }
                }
            }
            else
            {
                if (center.InBounds(map))
                {
                    yield return center;
                }
            }
        }
        /// <summary>
        /// 当中心格子是深水时，对中心格子及其周围一定范围内具有肥沃度的土壤进行“盐渍化”处理，
        /// 将表面土壤（如沙、泥、原有土壤）替换为特定的盐化/受损土壤地形，并发出提示消息。
        /// </summary>
        public static void DoSaltDamage(IntVec3 center, Map map, int radius)
        {
            // 只有当中心格子是深水地形时才触发盐渍化逻辑
            if (center.GetTerrain(map) != TerrainDefOf.WaterDeep && center.GetTerrain(map) != TerrainDefOf.WaterOceanDeep)
            {
                // Only deep fresh or deep ocean water at the center triggers any change.
                return;
            }
            // Unlike GetRectCells, a radius of 0 or less changes nothing here.
            if (radius > 0)
            {
                // 标记是否有任何被改变的格子
                bool saltDamage = false;
                IEnumerable<IntVec3> cells = GetRectCells(center, map, radius);
                foreach (IntVec3 cell in cells)
                {
                    // Every cell of the square, including the center, goes through the same
                    // fertility test.
                    TerrainDef terrain = cell.GetTerrain(map);
                    // 仅处理有肥沃度的土壤格子
                    if (terrain.fertility > 0f)
                    {
                        // 针对不同地形替换为相应的盐化版本
                        if (terrain == TerrainDefOf.Sand)
                        {
                            // Sand becomes soft sand, marshy terrain becomes mud, and any other
                            // fertile terrain becomes the salt-damaged soil. If a replacement is
                            // itself fertile, a later overlapping call sends it through the final
                            // branch.
                            map.terrainGrid.SetTerrain(cell, LFDefOf.SoftSand);
                        }
                        else if (terrain == LFDefOf.MarshyTerrain)
                        {
                            map.terrainGrid.SetTerrain(cell, LFDefOf.Mud);
                        }
                        else
                        {
                            map.terrainGrid.SetTerrain(cell, LFDefOf.LFTerr_SaltDamagedSoil);
                        }
                        // The flag is set for every fertile cell, even when SetTerrain writes the
                        // def the cell already had.
                        saltDamage = true;
                    }
                }
                // 若有任何格子被更改则显示消息通知玩家
                if (saltDamage)
                {
                    // One message is posted per call, however many cells changed.
                    Messages.Message("SoilWasSaltDamagedByDeepwater".Translate(), MessageTypeDefOf.NeutralEvent);
                }
            }
        }

    }
}
