/*
 * Completes a building expedition. The factory's expedition type picks one completion dialogue,
 * and that building's economy changes are wrapped in a callback handed to the messenger, so they
 * take effect only when the conversation finishes or is ended, not when Finish runs. Every branch
 * adds one building of its kind, raises happiness, and moves the expedition's workers out of
 * unitsInExpedition and back into the worker pool. Most branches also add one point to a matching
 * production stat.
 */
using UnityEngine;
using static ExpeditionSystem;

public class BuildStructureExpedition : Expedition
{
    /// <summary>
    /// Expedition types outside these nine building kinds match no branch, so nothing is queued and
    /// the workers stay counted in unitsInExpedition.
    /// </summary>
    public override void Finish()
    {
        if (factory.expeditionType == ExpeditionType.BuildTown)
        {
            // The lambda reads workers when it runs, possibly many frames later, not when it is
            // queued; until then the economy does not show the new building.
            messengerSystem.QueueDialogueConversation(messengerSystem.builtTown, null, null, () =>
            {
                economySystem.towns++;
                // A town gives five happiness, a forum two, and every other building one.
                economySystem.happinessPoints += 5;
                economySystem.workers += workers;
                // Both lines use the same workers value, so idle plus expedition units stay the
                // same in total; e.g. 4 returning workers take unitsInExpedition from 10 to 6 and
                // workers from 20 to 24.
                economySystem.unitsInExpedition -= workers;
            });
        }
        else if (factory.expeditionType == ExpeditionType.BuildHouse)
        {
            messengerSystem.QueueDialogueConversation(messengerSystem.builtHouse, null, null, () =>
            {
                economySystem.houses++;
                economySystem.happinessPoints += 1;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            });
        }
        else if (factory.expeditionType == ExpeditionType.BuildMine)
        {
            messengerSystem.QueueDialogueConversation(messengerSystem.builtMine, null, null, () =>
            {
                economySystem.mines++;
                // Mine, farm, workshop, academy and barracks each add one point to their own
                // production stat; town, house, guard tower and forum add none.
                economySystem.miningPoints += 1;
                economySystem.happinessPoints += 1;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            });
        }
        else if (factory.expeditionType == ExpeditionType.BuildFarm)
        {
            messengerSystem.QueueDialogueConversation(messengerSystem.builtFarm, null, null, () =>
            {
                economySystem.farms++;
                economySystem.farmingPoints += 1;
                economySystem.happinessPoints += 1;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            });
        }
        else if (factory.expeditionType == ExpeditionType.BuildWorkshop)
        {
            messengerSystem.QueueDialogueConversation(messengerSystem.builtWorkshop, null, null, () =>
            {
                economySystem.workshops++;
                economySystem.workshopPoints += 1;
                economySystem.happinessPoints += 1;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            });
        }
        else if (factory.expeditionType == ExpeditionType.BuildGuardTower)
        {
            messengerSystem.QueueDialogueConversation(messengerSystem.builtGuardTower, null, null, () =>
            {
                economySystem.guardTowers++;
                economySystem.happinessPoints += 1;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            });
        }
        else if (factory.expeditionType == ExpeditionType.BuildAcademy)
        {
            messengerSystem.QueueDialogueConversation(messengerSystem.builtAcademy, null, null, () =>
            {
                economySystem.academies++;
                economySystem.researchPoints += 1;
                economySystem.happinessPoints += 1;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            });
        }
        else if (factory.expeditionType == ExpeditionType.BuildBarracks)
        {
            messengerSystem.QueueDialogueConversation(messengerSystem.builtBarracks, null, null, () =>
            {
                economySystem.barracks++;
                economySystem.trainingPoints += 1;
                economySystem.happinessPoints += 1;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            });
        }
        else if (factory.expeditionType == ExpeditionType.BuildForum)
        {
            messengerSystem.QueueDialogueConversation(messengerSystem.builtForum, null, null, () =>
            {
                economySystem.forums++;
                economySystem.happinessPoints += 2;
                economySystem.workers += workers;
                economySystem.unitsInExpedition -= workers;
            });
        }
    }
}
