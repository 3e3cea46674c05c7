/*
 * Describes one SPI memory device to the programmer framework. The constructor sets fixed
 * catalogue and electrical values. Init turns them into one shared StdSpiAlgorithmSettings object
 * and read and page-program command descriptions, then builds the flash region and the power and
 * status register operations from them. ConstructOperationQueue orders those operations for a job,
 * reading JobProcessEnum and writing the chosen JobOperation back into the shared settings. Init
 * must run before ConstructOperationQueue, because the queue indexes PreRegionOperations and
 * PostRegionOperations and writes to Parameters, all filled there.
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
  public class Algo25 : BaseAlgo, IDriverOperationQueue
  {
    /// <summary>
    /// Init reads this for both command descriptions, so it must be changed before Init runs to
    /// take effect.
    /// </summary>
    public uint AddressBytesCnt { get; set; }
    public Enum JobBceProcessEnum { get; set; }
    /// <summary>
    /// Built by Init and handed to every operation created there; ConstructOperationQueue
    /// overwrites its JobOperation on each call.
    /// </summary>
    public StdSpiAlgorithmSettings Parameters { get; set; }

    public Algo25()
    {
      Name = "MTC 25XX support";
      DriverFeature = "Status Register Support";
      ReleaseStatus = DriverReleaseStatus.PRODUCTION;
      AlgoTypeVersion = 1;
      Version = 0;
      AlgoFlavor = 0;
      Keywords = "Serial NOR Flash";
      DeviceId = 22326;
      MemorySize = "16kBit";
      Manufacturer = ManufacturerList.Microchip;
      DeviceMenuName = "AT25160B-SSHL";
      PartNamesString = "AT25160B-SSHL,AT25160B-SSPDGV";
      DevicePackage = "SO8";
      AdapterListString = "130102";
      PageSize = 32;
      NumUserPages = 64;
      AddressBytesCnt = 2;
      ClockSpeed = ClockFrequency.Frequency6000kHz;
      PinResourceFilter = new string[] { "EX1", "EX9 ", "EX10", "EX11&SKIP", "EX12 ", "EX18" };
      // Uses the values assigned above, so it must stay after them; moved earlier, it would use
      // whatever those properties held at that point.
      DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);
      IoVoltage = VoltageLevel.Voltage3300;
      InitTimeoutMs = 3000;
      BusyTimeoutMs = 500;
      // 12 sets bits 3 and 2, the BP[1:0] row listed in FootNotes.
      StatusRegisterMask = 12;
      FootNotes = "Status Register:\n  Bit        Name                            Settings:";
      JobBceProcessEnum = JobBceProcess.BlankCheck;
      // With 32-byte pages and 64 pages the size is 2048 bytes, so this branch runs: bit 7 (128)
      // is added, giving 140, and the bit 7 row is appended before the BP row below.
      if ((PageSize * NumUserPages) >= 1024)
      {
        StatusRegisterMask = 140;
        FootNotes += "\n   7         Write Protect Enable     0: Disabled(Default), 1: Enabled";
      }
      FootNotes += "\n  3-2       BP[1:0]                           See Protected Area table";
      AlgoVersioning = new AlgoVersioning();
    }

    public override void Init()
    {
      AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
      PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);

      // Both commands take their address length from AddressBytesCnt, which the constructor sets
      // to 2.
      var serialReadParameters = new SQspiCommandParameters(
        "Normal Read",
        0x03, // Normal READ
        1, // command bits per clock
        1, // address bits per clock
        1, // data bits per clock
        AddressBytesCnt, // address byte count
        0, // dummy byte count
        0); // dummy clocks

      var programParameters = new SQspiCommandParameters(
        "Page Programming",
        0x02, // Page Program
        1, // command bits per clock
        1, // address bits per clock
        1, // data bits per clock
        AddressBytesCnt, // address byte count
        0, // dummy byte count
        0, // dummy clocks
        5, // status reg clocks
        6, // status reg command
        252, // status reg mask upper
        0, // status reg mask lower
        0xFF); // status reg write pass

      // Snapshot of the properties as they stand when Init runs; later assignments to PageSize,
      // StatusRegisterMask and the rest are not seen through Parameters.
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
      // ConstructOperationQueue picks index 0 of each list, so these must stay the first entries
      // added.
      PreRegionOperations.Add(new ClearStatusRegister(FpgaApi, Parameters, 0x00));
      PostRegionOperations.Add(new StatusRegister(FpgaApi, Parameters, 0x00));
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
      // JobProcessEnum is compared by its integer value; every value other than
      // AutomaticallyCheckBlank maps to EraseAndProgram.
      var jobProcess = Convert.ToInt32(JobProcessEnum);
      var jobOperationAccordingToBceCheckbox = jobProcess == (int)JobProcess.AutomaticallyCheckBlank ? JobOperation.AutoDetect : JobOperation.EraseAndProgram;

      if (type == ExecutionFlowType.DifferentialFlow)
      {
        Parameters.JobOperation = jobOperationAccordingToBceCheckbox;

        // The status register is cleared only in AutoDetect mode; the AlwaysErase path goes
        // straight to program and verify.
        if (Parameters.JobOperation == JobOperation.AutoDetect)
        {
          operations.Enqueue(new DriverOperation(DriverOperationType.RunOnce, PreRegionOperations[0]));
        }
        // Programming runs only when index 0 is among the enabled regions; with null or without 0
        // the queue holds only status register steps. Example: AutomaticallyCheckBlank with
        // regions {0} yields clear status, blank-and-size-checked program, verify, then
        // StatusRegister.
        if (enabledRegions != null && enabledRegions.Contains(0))
        {
          // Other JobProcess values add no program or verify step.
          switch (jobProcess)
          {
            case (int)JobProcess.AutomaticallyCheckBlank:
              operations.Enqueue(new DriverOperation(DriverOperationType.ProgramRegionWithBlankAndSizeCheck, null, enabledRegions));
              operations.Enqueue(new DriverOperation(DriverOperationType.VerifyRegion, null, enabledRegions));
              break;
            case (int)JobProcess.AlwaysErase:
              operations.Enqueue(new DriverOperation(DriverOperationType.ProgramWholeRegion, null, enabledRegions));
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
      // Both operation sets of each kind are checked; problems are added to the ref collection.
      return ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2);
    }
  }
}
