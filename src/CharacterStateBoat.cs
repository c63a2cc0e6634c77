/*
 * Character state for boarding the boat. On entry it finds the object tagged Boat and teleports
 * the character to a random point near (48, 0, 0). Process marks the character on board once it
 * stands still inside the bounds of the boat's collider.
 */
using UnityEngine;
using Jet;

public class CharacterStateBoat : CharacterStateBase
{
    bool onBoat = false;
	Boat boat = null;
	Collider boatCollider = null;

	Vector3 startPosition = new Vector3 (48f, 0f, 0f);
	Vector3 startRange = new Vector3 (2.5f, 0f, 2.5f);

    public override void OnEnter(AICharacter character)
    {
        base.OnEnter(character);

		// The boat is looked up only once per state instance.
		if (!boat)
		{
			var obj = GameObject.FindGameObjectWithTag("Boat");
			boat = obj ? obj.GetComponent<Boat>() : null;
			boatCollider = obj ? obj.GetComponent<Collider>() : null;
		}

		onBoat = false;

        // x and z fall within 2.5 of 48 and 0.
        Vector3 pos = new Vector3(Random.Range(startPosition.x - startRange.x, startPosition.x + startRange.x), 0, Random.Range(startPosition.z - startRange.z, startPosition.z + startRange.z));
        pos.y = WorldUtils.GetTerrainHeight(pos.x, pos.z, false);
        character.TeleportToLocation(pos);
    }

    public override void Process()
    {
        if (!m_Character.IsTravelling() && !onBoat && boatCollider)
        {
			if (boatCollider.bounds.Contains(m_Character.transform.position))
            {
                onBoat = true;
                // SetInsideBuilding hides the shadow and makes the next asset refresh remove the
                // render model.
                m_Character.SetInsideBuilding(true);
            }
        }
    }

    public override bool IsOnboardBoat()
    {
        return onBoat;
    }
}
