/*
 * Interface that exposes learning and achievement objects and a ModelUpdateWorking callback.
 */
using SELROZA;
using Mijnlieff.Model;
namespace Mijnlieff.Controller
{
	public interface IGameController
	{
		LearningModel GetLearningModel();

		AchievementManager GetAchievementManager();

		void ModelUpdateWorking();
	}
}
