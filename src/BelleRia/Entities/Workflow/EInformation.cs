using System;

namespace BelleRia.Entities.Workflow
{
    public class EInformation
    {
    }
}
