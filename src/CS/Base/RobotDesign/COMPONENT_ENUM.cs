namespace CS.Base.RobotDesign
{
    /// <summary>
    /// The parts a robot design can have. The values index the robots' per-component arrays, so
    /// the order is fixed by the ranges the code loops over:
    /// - DIY_WheelWithArm_RobotEntity sizes its arrays CLOCK_SENSOR + 1, so every part a simulated
    ///   design uses (0..CLOCK_SENSOR) fits them.
    /// - Actuators are LEFT_WHEEL..LA_ROT: the n-th present one takes the AI's n-th command.
    /// - Sensors are ULTRA_SONIC_SENSOR..CLOCK_SENSOR: the n-th present one fills the AI's n-th
    ///   reading. POSITION_SENSOR and ACCEL_SENSOR write a second value into the slot after their
    ///   own (POSITION_SENSOR_Y, ACCEL_SENSOR_Z); a design lists that slot too for the AI to get it.
    /// - WheelBot_Real: actuators lie strictly between COM_LED0 and COM_US0 - 1 (so 39 is left
    ///   unnamed), sensors from COM_US0 up to COMPONENTENUM_COUNT, which counts all values.
    /// Values are numbered explicitly: names are written into files and entity names, values into
    /// the arrays.
    /// </summary>
    public enum COMPONENT_ENUM
    {
        // body parts, neither actuator nor sensor
        CHASSIS = 0,
        CASTER_WHEEL = 1,
        FRONT_WHEEL = 2,
        BACK_WHEEL = 3,
        LED_LIGHT_TEAM = 4,

        // actuators: LEFT_WHEEL..LA_ROT
        LEFT_WHEEL = 5,
        RIGHT_WHEEL = 6,
        LED_LIGHT = 7,
        LED_LIGHT_GREEN = 8,
        LED_LIGHT_RED = 9,
        LED_LIGHT_BLUE = 10,
        LA_ROT = 11,

        // sensors: ULTRA_SONIC_SENSOR..CLOCK_SENSOR
        ULTRA_SONIC_SENSOR = 12,
        ULTRA_SONIC_SENSOR_1 = 13,
        ULTRA_SONIC_SENSOR_2 = 14,
        ULTRA_SONIC_SENSOR_3 = 15,
        // Each colour sensor gives red (or grey), then green in its _RED slot and blue in its _BLUE
        // slot; the _BLUE part in a design makes the sensor report all three.
        COLOR_SENSOR_1 = 16,
        COLOR_SENSOR_1_RED = 17,
        COLOR_SENSOR_1_BLUE = 18,
        COLOR_SENSOR_2 = 19,
        COLOR_SENSOR_2_RED = 20,
        COLOR_SENSOR_2_BLUE = 21,
        COLOR_SENSOR_3 = 22,
        COLOR_SENSOR_3_RED = 23,
        COLOR_SENSOR_3_BLUE = 24,
        COLOR_SENSOR_4 = 25,
        COLOR_SENSOR_4_RED = 26,
        COLOR_SENSOR_4_BLUE = 27,
        COMPASS_SENSOR = 28,
        POSITION_SENSOR = 29,
        POSITION_SENSOR_Y = 30,
        ACCEL_SENSOR = 31,
        ACCEL_SENSOR_Z = 32,
        CLOCK_SENSOR = 33,

        // real robot (WheelBot_Real)
        COM_LED0 = 34,
        COM_WHEEL0 = 35,
        COM_WHEEL1 = 36,
        COM_WHEEL2 = 37,
        COM_WHEEL3 = 38,
        COM_US0 = 40,
        COM_BOT_TIME = 41,
        COMPONENTENUM_COUNT = 42,
    }
}
