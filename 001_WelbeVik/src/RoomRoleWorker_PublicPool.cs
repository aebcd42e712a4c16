/*
 * Scores a hot spring room that holds a pool marker as a public pool, above the private pool score.
 */
using System.Linq;
using Verse;

namespace WelbeVik;

public class RoomRoleWorker_PublicPool : RoomRoleWorker_PrivatePool
{
	public override float GetScore(Room room)
	{
		return room.ContainedThings<Building_PoolMarker>().Any() ? base.GetScore(room) * 2f : 0f;
	}
}
