using Dorvorio.Shared.Models.API.Content.Ownership;
using Dorvorio.Shared.Models.API.Content.Production;

namespace Dorvorio.Shared.Models.API.Content
{
    /// <summary>The API envelope of a search for production profiles.</summary>
    public class GetProductionProfilesModel : DorvorioApiResponseEnvelope<ProductionProfileDto[]>
    {
    }

    /// <summary>The API envelope of a search for production profile sets.</summary>
    public class GetProductionProfileSetModel : DorvorioApiResponseEnvelope<ProfileSetDto[]>
    {
    }

    /// <summary>The API envelope of a search for portfolio scenarios.</summary>
    public class GetScenariosModel : DorvorioApiResponseEnvelope<ScenarioDto[]>
    {
    }

    /// <summary>The API envelope of a search for ownership sets.</summary>
    public class GetOwnershipSetModel : DorvorioApiResponseEnvelope<OwnershipSetDto[]>
    {
    }

    /// <summary>The API envelope of the asset ownerships of a content or an ownership set.</summary>
    public class GetOwnershipForContentModel : DorvorioApiResponseEnvelope<AssetOwnershipDto[]>
    {
    }
}
