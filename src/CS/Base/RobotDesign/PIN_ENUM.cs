namespace CS.Base.RobotDesign
{
    /// <summary>
    /// The controller pin a real robot's part is wired to. WheelBot_Real takes a wheel's slot in
    /// its speed commands from the pin: PIN_PORT0_CH0..PIN_LZ_J4 (13..16) give slots 0..3 as
    /// pin - 13, and PIN_J1P1..PIN_J4P2 are eight consecutive pins, two per motor connector.
    /// </summary>
    public enum PIN_ENUM
    {
        // not wired (simulated parts)
        NONE = 0,

        // motor ports: slot = pin - 13
        PIN_PORT0_CH0 = 13,
        PIN_PORT0_CH1 = 14,
        PIN_PORT1_CH0 = 15,
        PIN_LZ_J4 = 16,

        // connectors J1..J4, two pins each: slot = pin - PIN_J1P1, halved for a two-pin motor
        PIN_J1P1 = 17,
        PIN_J1P2 = 18,
        PIN_J2P1 = 19,
        PIN_J2P2 = 20,
        PIN_J3P1 = 21,
        PIN_J3P2 = 22,
        PIN_J4P1 = 23,
        PIN_J4P2 = 24,
    }
}
