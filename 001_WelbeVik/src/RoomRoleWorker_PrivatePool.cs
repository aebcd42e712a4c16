/*
 * Scores a room with hot spring cells as a private pool; the public pool worker scores higher when
 * the room also holds a pool marker.
 */
using System.Linq;
using RimWorld;
using Verse;

namespace WelbeVik;

public class RoomRoleWorker_PrivatePool : RoomRoleWorker
{
	public override float GetScore(Room room)
	{
		return room.Cells.Any(c => c.GetTerrain(room.Map) == TerrainDefOf.HotSpring) ? 100f : 0f;
	}
}
