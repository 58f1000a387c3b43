using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UnityEngine;

namespace Dalrolin.Simulation
{
    /// <summary>
    /// A profile describing the characteristics of a simple vehicle engine.
    /// </summary>
    public class EngineProfile
    {
        /// <summary>
        /// Create a default profile. This profile has an un-throttled engine.
        /// </summary>
        public EngineProfile()
        {
        }

        /// <summary>
        /// Create a profile with the given parameters.
        /// </summary>
        /// <param name="maximumPower">The maximum power of the engine. Suggested value: 206f.</param>
        /// <param name="rampUp">The engine ramp-up rate to maximum power. Suggested value: 3.5f.</param>
        /// <param name="rampDown">The engine ramp-down rate to minimum power. Suggested value: 3.5f.</param>
        /// <param name="brakingPower">The maximum braking power. Suggested value: 5.0f.</param>
        /// <param name="hasThrottle">Whether the engine has a special throttle with preset speed values.</param>
        public EngineProfile(float maximumPower, float rampUp, float rampDown, float brakingPower, bool hasThrottle)
        {
            MaximumEnginePower = maximumPower;
            BrakingPower = brakingPower;
            EngineRampUpRate = rampUp;
            EngineRampDownRate = rampDown;
            this.hasThrottle = hasThrottle;
        }

        /// <summary>
        /// The flag indicating whether this profile has a throttle.
        /// </summary>
        private bool hasThrottle;
        /// <summary>
        /// Whether this engine profile has a throttle.
        /// </summary>
        public virtual bool HasThrottle { get { return hasThrottle; } }

        /// <summary>
        /// Look up the throttle setting and return the percentage of power output this engine uses.
        /// </summary>
        /// <param name="setting">The engine throttle setting to look up.</param>
        /// <param name="percent">The percentage, from 0.0f to 1.0f.</param>
        /// <returns>True if the value was found, False otherwise.</returns>
        public virtual bool GetEnginePowerPercentageForThrottleSetting(SimpleVehicleEngine.EngineThrottleSettings setting, out float percent)
        {
            // The out parameter must be assigned on every path, including the default branch.
            percent = 0f;
            switch (setting)
            {
                case SimpleVehicleEngine.EngineThrottleSettings.Off:
                // Off and Idle both give zero power, so the engine ramps down to a stop under
                // either setting.
                case SimpleVehicleEngine.EngineThrottleSettings.Idle:
                    percent = 0.0f;
                    return true;
                case SimpleVehicleEngine.EngineThrottleSettings.Slow:
                    percent = 0.25f;
                    return true;
                case SimpleVehicleEngine.EngineThrottleSettings.Normal:
                    percent = 0.5f;
                    return true;
                // Fast maps to 1.0, full power: for example, 206 N at the suggested maximum.
                case SimpleVehicleEngine.EngineThrottleSettings.Fast:
                    percent = 1.0f;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The maximum engine power, in Newtons.
        /// </summary>
        private float maximumEnginePower;
        /// <summary>
        /// The maximum engine power, in Newtons.
        /// </summary>
        public virtual float MaximumEnginePower
        {
            get
            {
                return maximumEnginePower;
            }
            set
            {
                // It's impossible for an engine to have negative power.
                maximumEnginePower = Mathf.Max(0.0f, value);
            }
        }
        /// <summary>
        /// The rate at which the engine ramps up.
        /// The value should be supplied as a percentage. Example: if the max power is 100 kW and the rate is 50%,
        /// then the amount of power the engine ramp ups is 50 kW.
        /// </summary>
        private float engineRampUpRate;
        /// <summary>
        /// The rate at which the engine ramps up.
        /// The value should be supplied as a percentage. Example: if the max power is 100 kW and the rate is 50%,
        /// then the amount by which the engine ramps up is 50 kW.
        /// </summary>
        public virtual float EngineRampUpRate
        {
            get
            {
                return engineRampUpRate;
            }
            set
            {
                engineRampUpRate = value;
            }
        }
        /// <summary>
        /// The rate at which the engine ramps down to minimum power.
        /// The value should be supplied as a percentage. Example: if the max power is 100 kW and the down rate is 43%,
        /// then the amount by which the engine ramps down is 43 kW.
        /// </summary>
        private float engineRampDownRate;
        /// <summary>
        /// The rate at which the engine ramps down to minimum power.
        /// Measured by dividing the amount of power lost per second,
        /// by the maximum amount of power available from the engine.
        /// </summary>
        public virtual float EngineRampDownRate
        {
            get
            {
                return engineRampDownRate;
            }
            set
            {
                engineRampDownRate = value;
            }
        }
        /// <summary>
        /// A measure of the braking power. The maximum braking power is the maximum engine power multiplied by this value.
        /// </summary>
        private float brakingPower;
        /// <summary>
        /// The power of the engine when applying maximum brake force.
        /// If set to 5, then brakes are applied at 500% maximum engine power.
        /// This means, if an engine has 100 kW of power, then the maximum brake power is 500 kW.
        /// </summary>
        public virtual float BrakingPower
        {
            get { return brakingPower; }
            set { brakingPower = value; }
        }
    }

    /// <summary>
    /// Per-frame longitudinal model. Engine power is treated directly as a force in Newtons, ramped
    /// toward a target and combined with brake, drag and friction to integrate speed.
    /// </summary>
    public class SimpleVehicleEngine
    {
        public enum EngineEvents
        {
            None,
            /// <summary>
            /// The engine has been ignited
            /// </summary>
            Started,
            /// <summary>
            /// The engine has stopped
            /// </summary>
            Stopped,
            /// <summary>
            /// The engine is stopping
            /// </summary>
            SlowingDown
        }

        public enum EngineThrottleSettings
        {
            Off,
            Idle,
            Slow,
            Normal,
            Fast
        }

        public delegate void EngineEventHandler(EngineEvents engineEvent);

        /// <summary>
        /// Initialised with an empty delegate so that raising the event never needs a null check.
        /// </summary>
        public event EngineEventHandler OnEngineEvent = delegate { };

        private bool engineSlowingDown = false;

        private EngineEvents lastEngineEvent = EngineEvents.None;

        private void RaiseEngineEvent(EngineEvents engineEvent)
        {
            // SlowingDown is reported once per slow-down phase; repeats are dropped until a
            // different event resets the latch.
            if (engineEvent == EngineEvents.SlowingDown)
            {
                if (!engineSlowingDown)
                    engineSlowingDown = true;
                else
                    return;
            }
            else
                engineSlowingDown = false;

            lastEngineEvent = engineEvent;
            OnEngineEvent(engineEvent);
        }

        /// <summary>
        /// Holds the last event actually raised, so suppressed repeats of SlowingDown do not update
        /// it.
        /// </summary>
        public EngineEvents LastEngineEvent
        {
            get
            {
                return lastEngineEvent;
            }
        }

        /// <summary>
        /// Whether the engine <b>only</b> has settings/throttles with speed presets.
        /// </summary>
        public bool DoesEngineHaveThrottle
        {
            get
            {
                return engineProfile.HasThrottle;
            }
        }

        /// <summary>
        /// The current engine throttle setting.
        /// </summary>
        private EngineThrottleSettings currentThrottleSetting = EngineThrottleSettings.Off;
        /// <summary>
        /// The current engine throttle setting.
        /// </summary>
        public EngineThrottleSettings CurrentThrottleSetting { get { return currentThrottleSetting; } }
        /// <summary>
        /// Change the current engine throttle.
        /// </summary>
        public void SetThrottle(EngineThrottleSettings setting)
        {
            // This only has an effect when the profile has a throttle; otherwise RunEngine reads
            // desiredEnginePower instead.
            currentThrottleSetting = setting;
        }

        /// <summary>
        /// Build a debug string in this buffer if debugging is enabled.
        /// </summary>
        private System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(256);

        /// <summary>
        /// Enable or disable debug output for the engine. This will only capture the last
        /// Engine calculation, but you can use it to trace velocity per frame, forces, etc.
        /// </summary>
        public bool EnableDebugOutput { get; set; }

        /// <summary>
        /// The last debug output.
        /// </summary>
        /// <remarks>
        /// Enable <see cref="EnableDebugOutput"/> for this property to work.
        /// </remarks>
        public string DebugOutput { get { return lastDebugOutput; } }

        /// <summary>
        /// The last debug output.
        /// </summary>
        private string lastDebugOutput = "";

        /// <summary>
        /// Create a new engine simulation.
        /// </summary>
        /// <param name="engine">The engine profile to use.</param>
        /// <param name="physics">The physical parameters for the engine.</param>
        public SimpleVehicleEngine(EngineProfile engine, PhysicsProfile physics, bool enableDebugging = false)
        {
            // The profiles are stored by reference and not copied, so later changes to them affect
            // this engine. Passing null makes the first Update throw.
            SetEngineProfile(engine);
            SetPhysicsProfile(physics);
            EnableDebugOutput = enableDebugging;
        }

        /// <summary>
        /// How far the vehicle travelled over this simulation's lifetime.
        /// </summary>
        private float distanceTravelled = 0f;

        /// <summary>
        /// How far the vehicle travelled over this simulation's lifetime.
        /// </summary>
        public float DistanceTravelled
        {
            get
            {
                return distanceTravelled;
            }
        }

        /// <summary>
        /// The vehicle velocity in the previous simulation step.
        /// </summary>
        private float previousVelocity = 0f;

        /// <summary>
        /// The last velocity.
        /// </summary>
        public float PreviousVelocity { get { return previousVelocity; } }

        /// <summary>
        /// The vehicle velocity in the current simulation step.
        /// </summary>
        private float currentVelocity = 0f;

        /// <summary>
        /// The current velocity.
        /// </summary>
        public float CurrentVelocity
        {
            get
            {
                return currentVelocity;
            }
            set
            {
                currentVelocity = Mathf.Max(0f, value);
                // Setting the velocity directly also sets previousVelocity, so the next delta
                // starts from zero. A zero velocity also kills engine power.
                previousVelocity = currentVelocity;
                if (currentVelocity == 0f)
                    currentEnginePower = 0f;
            }
        }

        private float VelocityDelta
        {
            get
            {
                return currentVelocity - previousVelocity;
            }
        }

        /// <summary>
        /// The engine's desired power level.
        /// </summary>
        private float desiredEnginePower = 0f;

        /// <summary>
        /// The desired engine power.
        /// </summary>
        public float DesiredEnginePower { get { return desiredEnginePower; } }

        /// <summary>
        /// Set the desired engine power.
        /// </summary>
        public void SetDesiredEnginePower(float powerPercentage)
        {
            // This keeps things neat.
            if (DoesEngineHaveThrottle)
            {
                lastDebugOutput = "Engine uses throttle, user-supplied desired power value ignored.";
                return;
            }

            // Clamped to the range 0 to 1; it is a fraction of maximum power, not a value in
            // Newtons.
            desiredEnginePower = Mathf.Clamp01(powerPercentage);
        }

        /// <summary>
        /// The current engine power level.
        /// </summary>
        private float currentEnginePower = 0f;

        /// <summary>
        /// The current engine power level in Newtons.
        /// </summary>
        public float CurrentEnginePower { get { return currentEnginePower; } }

        /// <summary>
        /// The current engine power level expressed as a percentage.
        /// </summary>
        public float CurrentEnginePowerAsPercentage { get { return currentEnginePower / engineProfile.MaximumEnginePower; } }

        /// <summary>
        /// The engine profile we're using.
        /// </summary>
        private EngineProfile engineProfile = new EngineProfile();

        /// <summary>
        /// The engine profile we're using.
        /// </summary>
        public EngineProfile CurrentEngineProfile { get { return engineProfile; } }

        /// <summary>
        /// Change the active engine profile. The engine profile defines how the engine will perform for different throttle settings.
        /// </summary>
        public void SetEngineProfile(EngineProfile profile)
        {
            engineProfile = profile;
        }

        /// <summary>
        /// Whether the brake force is on or off.
        /// </summary>
        private bool brakeOn = false;

        /// <summary>
        /// Whether the brake is on or off.
        /// </summary>
        public bool IsBrakeOn
        {
            get
            {
                return brakeOn;
            }
        }

        /// <summary>
        /// Manually set the brake value.
        /// </summary>
        public void EnableBrake() { brakeOn = true; }
        /// <summary>
        /// Manually reset the brake value.
        /// </summary>
        public void DisableBrake() { brakeOn = false; }

        /// <summary>
        /// The current physics profile.
        /// </summary>
        private PhysicsProfile physicsProfile = new PhysicsProfile();

        /// <summary>
        /// The current physics profile.
        /// </summary>
        public PhysicsProfile CurrentPhysicsProfile { get { return physicsProfile; } }

        /// <summary>
        /// Update the current physics profile.
        /// </summary>
        /// <param name="profile">The physics profile to use.</param>
        public void SetPhysicsProfile(PhysicsProfile profile)
        {
            physicsProfile = profile;
        }

        /// <summary>
        /// The longest time step handled in a single update.
        /// This is used to handle extreme time steps in a sane fashion.
        /// </summary>
        private const float deltaTimeCap = 16f;
        /// <summary>
        /// The largest time step simulated at once. Longer time steps are split into steps of this size.
        /// </summary>
        private const float maximumTimeStep = 0.016667f;
        /// <summary>
        /// Update the engine simulation.
        /// </summary>
        /// <param name="deltaTime">The time step.</param>
        public void Update(float deltaTime)
        {
            // A 16-second cap on a 60 Hz step allows up to about 960 substeps. A 0.05 s frame runs
            // two full steps plus a remainder of about 0.0167.
            float clampedDelta = Mathf.Min(deltaTimeCap, deltaTime);
            while (clampedDelta > maximumTimeStep)
            {
                RunEngine(maximumTimeStep);
                // The break below stops the loop once what remains fits in one step, so a tiny
                // float remainder cannot cause an extra full step.
                clampedDelta = Mathf.Max(0f, clampedDelta - maximumTimeStep);
                // In case we have floating points that are too small to catch.
                if (clampedDelta <= maximumTimeStep)
                    break;
            }

            RunEngine(clampedDelta);
        }

        /// <summary>
        /// Simulate the engine for the given time period.
        /// </summary>
        /// <param name="dt">The time step.</param>
        private void RunEngine(float dt)
        {
            if (EnableDebugOutput)
                stringBuilder.Length = 0;

            // Zero or negative steps change nothing, but when debugging is on the debug buffer has
            // already been cleared.
            if (dt <= 0.0f)
                return;

            // All rates scale with maximum power, so a profile with zero power cannot move the
            // vehicle.
            float maxEnginePower = engineProfile.MaximumEnginePower;
            float engineThrottlePower = 0f;

            // For constant-speed throttles (cruises)
            if (DoesEngineHaveThrottle)
            {
                float percentage = 0f;
                if (engineProfile.GetEnginePowerPercentageForThrottleSetting(currentThrottleSetting, out percentage))
                    engineThrottlePower = Mathf.Lerp(0f, maxEnginePower, percentage);
                else
                    if (EnableDebugOutput)
                    stringBuilder.Append("Throttle error! Could not get engine power for setting: " + currentThrottleSetting.ToString());
            }
            // For normal engines
            else
            {
                engineThrottlePower = Mathf.Lerp(0f, maxEnginePower, desiredEnginePower);
            }

            // The force of inertia
            float velocityImpulse = 1f;
            // Whether the brake is on or off.
            bool engineBrakeOn = brakeOn;
            // The power of the brakes.
            float brakingForce = -maxEnginePower * engineProfile.BrakingPower;
            // The current power of the engine.
            float enemPower = currentEnginePower;
            // The ramp up rate of the engine. Number must be much smaller than maximum engine power.
            float erur = maxEnginePower * engineProfile.EngineRampUpRate;
            // The ramp down rate of the engine. Number must be much smaller than maximum engine power.
            float erdr = maxEnginePower * engineProfile.EngineRampDownRate;

            // Braking blocks ramp-up and forces ramp-down, even while below the throttle target.
            if (!brakeOn && currentEnginePower < engineThrottlePower)
            {
                currentEnginePower = Mathf.Min(engineThrottlePower, currentEnginePower + erur * dt);
            }
            else if (brakeOn || currentEnginePower > engineThrottlePower)
            {
                // The ramp-down can overshoot below a non-zero target, because this step is
                // clamped only at zero and not at engineThrottlePower; the next step ramps back up
                // toward the target.
                currentEnginePower = Mathf.Max(0f, currentEnginePower - erdr * dt);
            }

            // Started fires only on the transition from exactly zero power, not on every increase.
            if (currentEnginePower < enemPower)
                RaiseEngineEvent(EngineEvents.SlowingDown);
            else if (enemPower == 0f && currentEnginePower > 0f)
                RaiseEngineEvent(EngineEvents.Started);

            // Existing foce from throttle. Brakes are applied as negative force.
            float estForce = currentEnginePower;
            // If brakes are on, cause braking force to be applied.
            if (engineBrakeOn)
                estForce += brakingForce;

            // Physics profile properties.
            float mass = physicsProfile.Mass; // in kg
            float staticFriction = physicsProfile.StaticFriction; // Between vehicle and ground. In percent.
            float kineticFriction = physicsProfile.KineticFriction; // Between vehicle and ground. In percent.
            float airDens = physicsProfile.AirDensity; // in kg/m^3
            float frontalArea = physicsProfile.FrontalArea; // In meters squared area as seen from behind the object.
            float dragCoeff = physicsProfile.DragCoefficient; // How streamlined is this object? Car drag coefficients are < 1f.


            // Resistance forces
            float aeroCoeff = 0.5f * dragCoeff * frontalArea * airDens;
            // Below 1 m/s the static coefficient applies. Friction here is coefficient times mass,
            // without gravity.
            float friction = (currentVelocity < 1f ? staticFriction : kineticFriction) * mass;
            // For example, a mass of 1000 and a coefficient of 0.7 give 700, then a rolling
            // resistance of 35 N.
            float rollingResistanceCoeff = 0.05f * friction;

            // Drag grows with the square of speed: at 20 m/s with a coefficient of 0.3, an area of
            // 2 and a density of 1.29, the force is about -154.8 N.
            float fd = aeroCoeff * currentVelocity * currentVelocity * -velocityImpulse; // Aerodynamic drag in Newtons.
            // Rolling resistance is applied even at standstill. The velocity clamp below keeps it
            // from pushing the vehicle backwards.
            float fr = rollingResistanceCoeff * -velocityImpulse; // "Rolling resistance" or friction.

            // Forces of positive motion and positive forces.
            float effectivePower = estForce;
            float tractionMultiplier = physicsProfile.TractionMultiplier;
            // Traction scales only the engine and brake force, not drag or friction.
            effectivePower *= tractionMultiplier;

            // Total forces on any damn given object.
            float ft = effectivePower + fd + fr;

            // Get acceleration.
            float acceleration = ft / mass;

            previousVelocity = currentVelocity;
            // Get new velocity.
            currentVelocity = Mathf.Max(0f, currentVelocity + dt * acceleration);
            // This adds speed times dt, so the figure accumulates metres travelled.
            distanceTravelled += currentVelocity * dt;

            // Have we stopped?
            if (previousVelocity > 0f && currentVelocity == 0f)
                RaiseEngineEvent(EngineEvents.Stopped);

            if (EnableDebugOutput)
            {
                // Debugging details.
                stringBuilder.Append("Engine velocity: " + currentVelocity.ToString("00.00") + "\n");
                // This logs the force after braking but before traction is applied.
                stringBuilder.Append("Engine power: " + estForce.ToString("00.00") + "\n");
                stringBuilder.Append("Air density: " + airDens.ToString("00.00") + "\n");
                stringBuilder.Append("Drag: " + fd.ToString("00.00") + "\n");
                stringBuilder.Append("Friction: " + friction.ToString("00.00") + "\n");
                stringBuilder.Append("Rolling resist: " + fr.ToString("00.00") + "\n");
                stringBuilder.Append("Traction: " + effectivePower.ToString("00.00") + "\n");
                stringBuilder.Append("Force: " + ft.ToString("00.00") + "\n");
                stringBuilder.Append("Acceleration: " + acceleration.ToString("00.00") + "\n");
                stringBuilder.Append("Throttle: " + this.currentThrottleSetting.ToString() + "\n");
                stringBuilder.Append("Last event: " + this.lastEngineEvent.ToString());
                lastDebugOutput = stringBuilder.ToString();
            }
        }
    }

    /// <summary>
    /// A plain data holder. Mass must be non-zero, because RunEngine divides by it. The default
    /// constructor leaves every value at zero.
    /// </summary>
    public class PhysicsProfile
    {
        public static class MaterialDensities
        {
            /// <summary>
            /// Typical sea-level air density, suitable as the AirDensity argument.
            /// </summary>
            public const float Air = 1.29f; // kg/m^3
        }

        public PhysicsProfile() { }

        public PhysicsProfile(float mass, float staticFriction, float kineticFriction,
            float airDensity, float frontalArea, float dragCoeff, float tractionMultiplier)
        {
            Mass = mass;
            StaticFriction = staticFriction;
            KineticFriction = kineticFriction;
            AirDensity = airDensity;
            FrontalArea = frontalArea;
            DragCoefficient = dragCoeff;
            TractionMultiplier = tractionMultiplier;
        }

        public virtual float Mass { get; set; }
        public virtual float StaticFriction { get; set; }
        public virtual float KineticFriction { get; set; }
        public virtual float AirDensity { get; set; }
        public virtual float FrontalArea { get; set; }
        public virtual float DragCoefficient { get; set; }
        public virtual float TractionMultiplier { get; set; }
    }
}
