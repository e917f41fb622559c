/*
 * Maps a procedure kind to one of two procedures that Autofac injects by key through the KeyFilter
 * attributes on the constructor. Each call returns the very instance the constructor received, so
 * state set on a procedure, such as the extract destination, carries over to later calls.
 */
using System;
using Autofac.Features.AttributeFilters;
using Interfaces.Enums;
using Interfaces.SetupProcedures;

namespace SetupTSE.SetupProcedures
{
    /// <summary>
    /// Receives the keyed setup procedures from the container and picks one by its key.
    /// </summary>
    public class SetupProceduresRepository : ISetupProceduresRepository
    {
        private readonly ISetupProcedure _driverSetup;
        private readonly ISetupProcedure _extractDriver;

        public SetupProceduresRepository(
            [KeyFilter(SetupProcedure.DriverSetup)] ISetupProcedure driverSetup,
            [KeyFilter(SetupProcedure.ExtractDriver)] ISetupProcedure extractDriver)
        {
            _driverSetup = driverSetup;
            _extractDriver = extractDriver;
        }

        public ISetupProcedure GetSetupProcedure(SetupProcedure procedure)
        {
            switch (procedure)
            {
                case SetupProcedure.DriverSetup:
                    return _driverSetup;
                case SetupProcedure.ExtractDriver:
                    return _extractDriver;
                default:
                    // Any other value, such as an integer cast to the enum, throws here instead of
                    // giving back null.
                    throw new ArgumentOutOfRangeException(nameof(procedure), procedure, "Unknown setup procedure");
            }
        }
    }
}
