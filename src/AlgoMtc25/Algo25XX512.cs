/*
 * Describes a 512 kbit SPI memory part to the programmer framework in the same pattern as Algo25,
 * adding a chip ID check, a chip erase and job steps driven by JobBceProcessEnum. The constructor
 * sets fixed catalogue and electrical values. Init builds the shared StdSpiAlgorithmSettings, the
 * read and page-program command descriptions, the flash region and the pre, post and erase
 * operations. ConstructOperationQueue reads JobProcessEnum and JobBceProcessEnum, writes the
 * chosen JobOperation into the shared settings and returns the ordered steps. Init must run first,
 * since the queue picks operations by list position and uses EraseOperation, all set there.
 */
using AlgoApi;
using AlgoEvroliaBase;
using AlgoEvroliaBase.StdOperations;
using AlgoFoundation;
using DataIO.Viper.DriverInterface.Driver;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ViperExceptions;

namespace AlgoMtc25
{
  public class Algo25XX512 : BaseAlgo, IDriverOperationQueue
  {
    /// <summary>
    /// Created by Init and shared with every operation it builds; ConstructOperationQueue rewrites
    /// its JobOperation on each call.
    /// </summary>
    public StdSpiAlgorithmSettings Parameters { get; set; }

    public Algo25XX512()
    {
      Name = "MTC 25XX support";
      DriverFeature = "Status Register Support";
      ReleaseStatus = DriverReleaseStatus.PRODUCTION;
      AlgoTypeVersion = 1;
      Version = 0;
      AlgoFlavor = 0;
      Keywords = "Serial NOR Flash";
      DeviceId = 63519;
      MemorySize = "512kBit";
      Manufacturer = ManufacturerList.Microchip;
      DeviceMenuName = "25AA512-I/SN";
      PartNamesString = "25AA512-I/SN,25LC512-I/SN,25LC512-E/SN";
      DevicePackage = "SO8";
      AdapterListString = "130102";
      PageSize = 128;
      NumUserPages = 512;
      // Assigned before Init copies it into Parameters, the settings object the ID check operation
      // receives.
      ChipId = new byte[] { 41 };
      IoVoltage = VoltageLevel.Voltage3300;
      // Uses DeviceId, Version, AlgoTypeVersion and AlgoFlavor as assigned above, so it must stay
      // after them.
      DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);
      InitTimeoutMs = 3000;
      BusyTimeoutMs = 500;
      ClockSpeed = ClockFrequency.Frequency6000kHz;
      // 140 is 128 + 8 + 4: bits 7, 3 and 2, the rows listed in FootNotes.
      StatusRegisterMask = 140;
      FootNotes = "Status Register:\n  Bit       Name                           Settings:\n   7        Write Protect Enable     0: Disabled(Default), 1: Enabled\n  3-2      BP[1:0]                           See Protected Area table";
      PinResourceFilter = new string[] { "EX1&SKIP", "EX9&SKIP ", "EX10", "EX11&SKIP ", "EX12&SKIP ", "EX18&SKIP" };
      AlgoVersioning = new AlgoVersioning();
    }

    public override void Init()
    {
      AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
      PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

      // Address length is fixed at 2 here; 512 pages of 128 bytes give 65536 bytes, whose last
      // address 0xFFFF fits in two bytes.
      var serialReadParameters = new SQspiCommandParameters(
        "Normal Read",
        0x03, // Normal READ
        1, // command bits per clock
        1, // address bits per clock
        1, // data bits per clock
        2, // address byte count
        0, // dummy byte count
        0); // dummy clocks

      var programParameters = new SQspiCommandParameters(
        "Page Programming",
        0x02, // Page Program
        1, // command bits per clock
        1, // address bits per clock
        1, // data bits per clock
        2, // address byte count
        0, // dummy byte count
        0, // dummy clocks
        5, // status reg clocks
        6, // status reg command
        252, // status reg mask upper
        0, // status reg mask lower
        0xFF); // status reg write pass

      // Snapshot of the properties when Init runs; later assignments to them are not seen through
      // Parameters.
      Parameters = new StdSpiAlgorithmSettings
      {
        DutId = DutId,
        PageSize = PageSize,
        NumUserPages = NumUserPages,
        ClockSpeed = ClockSpeed,
        DataWidth = DataWidth,
        DataMode = DataMode,
        IoVoltage = IoVoltage,
        InitTimeoutMs = InitTimeoutMs,
        BusyTimeoutMs = BusyTimeoutMs,
        EraseTimeoutMs = EraseTimeoutMs,
        ChipId = ChipId,
        BlankState = BlankState,
        StatusRegisterMask = StatusRegisterMask,
      };

      IDictionary<string, string> regionFeatures = new Dictionary<string, string>();
      Flash = new FlashOperation("Flash", NumUserPages, regionFeatures, FpgaApi, Parameters, serialReadParameters, programParameters);
      MemoryRegions.Add(Flash);

      PowerUp = new PowerUpOperation(FpgaApi, Parameters);
      PowerDown = new PowerDownOperation(FpgaApi, Parameters);
      // Order matters: ConstructOperationQueue takes the ID check as PreRegionOperations[0] and
      // the status register clear as PreRegionOperations[1].
      PreRegionOperations.Add(new Algo25IdCheckOperation(FpgaApi, Parameters));
      PreRegionOperations.Add(new ClearStatusRegister(FpgaApi, Parameters, 0x00));
      PostRegionOperations.Add(new StatusRegister(FpgaApi, Parameters, 0x00));
      // Run by the RunEraseOperation step that the erase cases of JobBceProcessEnum queue.
      EraseOperation = new ChipErase(FpgaApi, Parameters);
    }

    public override string CollectDeviceInfo()
    {
      // Built only from a constant and two new Info objects, so the JSON does not depend on any
      // property of this algorithm.
      var deviceInfo = new ImageDescription<int, Info, Info>(1, new Info(), new Info());
      return JsonConvert.SerializeObject(deviceInfo);
    }

    public virtual Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
    {
      var operations = new Queue<DriverOperation>();
      var jobProcess = Convert.ToInt32(JobProcessEnum);
      // Every JobProcess value other than AutomaticallyCheckBlank maps to EraseAndProgram.
      var jobOperationAccordingToBceCheckbox = jobProcess == (int)JobProcess.AutomaticallyCheckBlank ? JobOperation.AutoDetect : JobOperation.EraseAndProgram;

      if (type == ExecutionFlowType.DifferentialFlow)
      {
        Parameters.JobOperation = jobOperationAccordingToBceCheckbox;

        // A disabled ID check is left out; the status register clear is queued only in AutoDetect
        // mode, which comes from AutomaticallyCheckBlank.
        if (PreRegionOperations[0].Enabled)
        {
          operations.Enqueue(new DriverOperation(DriverOperationType.RunOnce, PreRegionOperations[0]));
        }
        if (Parameters.JobOperation == JobOperation.AutoDetect)
        {
          operations.Enqueue(new DriverOperation(DriverOperationType.RunOnce, PreRegionOperations[1]));
        }
        // Steps are added in the fixed order blank check, erase, program. Example:
        // BlankCheckEraseAndProgram queues all three, EraseAndProgram queues erase then program,
        // Erase or Program alone queue one step, and any other value queues none.
        var jobBceProcess = Convert.ToInt32(JobBceProcessEnum);

        if (jobBceProcess == (int)JobBceProcess.BlankCheckEraseAndProgram)
          operations.Enqueue(new DriverOperation(DriverOperationType.BlankCheckRegion, null, enabledRegions));
        if (jobBceProcess == (int)JobBceProcess.Erase || jobBceProcess == (int)JobBceProcess.BlankCheckEraseAndProgram || jobBceProcess == (int)JobBceProcess.EraseAndProgram)
          operations.Enqueue(new DriverOperation(DriverOperationType.RunEraseOperation, EraseOperation));
        if (jobBceProcess == (int)JobBceProcess.Program || jobBceProcess == (int)JobBceProcess.BlankCheckEraseAndProgram || jobBceProcess == (int)JobBceProcess.EraseAndProgram)
          operations.Enqueue(new DriverOperation(DriverOperationType.ProgramWholeRegion, null, enabledRegions));

        // These steps come after the ones above and are added only when index 0 is enabled. Under
        // AlwaysErase only a verify is added, so the data it checks comes from the
        // JobBceProcessEnum program step; AutomaticallyCheckBlank adds a blank-and-size-checked
        // program and a verify.
        if (enabledRegions != null && enabledRegions.Contains(0))
        {
          switch (jobProcess)
          {
            case (int)JobProcess.AutomaticallyCheckBlank:
              operations.Enqueue(new DriverOperation(DriverOperationType.ProgramRegionWithBlankAndSizeCheck, null, enabledRegions));
              operations.Enqueue(new DriverOperation(DriverOperationType.VerifyRegion, null, enabledRegions));
              break;
            case (int)JobProcess.AlwaysErase:
              operations.Enqueue(new DriverOperation(DriverOperationType.VerifyRegion, null, enabledRegions));
              break;
          }
        }
      }
      else if (type == ExecutionFlowType.ReadOperation)
      {
        // Resetting to None keeps a mode left by an earlier differential flow out of the read.
        Parameters.JobOperation = JobOperation.None;

        if (enabledRegions != null && enabledRegions.Length > 0)
        {
          operations.Enqueue(new DriverOperation(DriverOperationType.ReadWholeRegion, null, enabledRegions));
        }
        else
        {
          // A null or empty region list fails before anything is returned, so no partial queue
          // reaches the caller.
          throw new ViperException(ErrorCodes.NoRegionsEnabled, @"ConstructOperationQueue has been called without a region enabled.");
        }
      }
      // Added for every flow that does not throw; a flow type matched by neither branch yields a
      // queue with only this step.
      operations.Enqueue(new DriverOperation(DriverOperationType.RunOnce, PostRegionOperations[0]));
      return operations;
    }

    public override bool Validate(ref Collection<DriverValidationError> errors)
    {
      // Both operation sets of each kind are checked, including the ID check and the status
      // register clear; problems are added to the ref collection.
      return ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2);
    }
  }
}
