/*
 * Integration tests that drive Device and DeviceFactory against the one unit reached through
 * UnitConnection. Most tests write settings through an open device and check them only after
 * reopen, which disconnects and connects a fresh Device, so the values come back from the unit.
 * Dispose disconnects every device the connection opened, so the next test finds the unit free.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IxvaNor.Communication;
using Xunit;

namespace IxvaNor.Tests
{
    /// <summary>
    /// Shares the "Unit" collection with FirmwareTests, so these tests never run alongside theirs
    /// on the same unit.
    /// </summary>
    [Collection("Unit")]
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each Fact, so a channel and factory are created
        /// and destroyed around every test.
        /// </summary>
        private UnitConnection m_unit = new UnitConnection();

        public void Dispose()
        {
            m_unit.Dispose();
        }

        [Fact]
        public void discoveryFindsTheUnitAndConnectReadsItsVersionAndParameters()
        {
            Device.Description desc = m_unit.findUnit();
            // A fresh unit is on loopback and held by no client, and its ARM and NIOS majors match
            // the constants in Device.
            Assert.Equal("127.0.0.1", desc.address.ToString());
            Assert.Equal(0u, desc.connected);
            Assert.Equal(Device.majorARM, desc.deviceVersion.armVersion.major);
            Assert.Equal(Device.majorNIOS, desc.deviceVersion.niosVersion.major);
            Assert.False(string.IsNullOrEmpty(desc.name));

            Device dev = m_unit.open();
            // 0.25 is written here and checked only after reopen, so the final assert proves it
            // reached the unit.
            dev.setParameter(KeyParameter.KEY_LUMA_CUTOFF_ID, 0.25f);
            dev = m_unit.reopen(dev);
            Assert.True(dev.Connected);
            // The version from discovery and the one from the connected device must agree in every
            // part.
            Assert.Equal(desc.deviceVersion, dev.DeviceVersion);
            Assert.Equal(0.25f, dev.getParameter(KeyParameter.KEY_LUMA_CUTOFF_ID));
        }

        /// <summary>
        /// A CommunicationChannel whose initialize was never called keeps handle 0, and the factory
        /// must refuse to start on it.
        /// </summary>
        [Fact]
        public void aFactoryOnAChannelThatIsNotOpenIsRefused()
        {
            // App shows errorCannotInitFactory and shuts down on this throw.
            Assert.Throws<CommException>(() => new DeviceFactory().initialize(new CommunicationChannel()));
        }

        [Fact]
        public void aUnitAlreadyHeldIsShownInUseAndRefused()
        {
            // This device stays connected for the rest of the test, so the next discovery sees the
            // unit as held. Dispose frees it afterwards.
            m_unit.open();
            Device.Description desc = m_unit.findUnit();
            Assert.Equal(1u, desc.connected);
            // The text of a held unit gains a prefix and still lists the colon-separated address
            // after an equals sign.
            Assert.StartsWith("(Already in use) ", desc.ToString());
            Assert.Contains("=02:00:5E:10:00:01", desc.ToString());

            // A second client cannot take the held unit, so createDevice throws instead.
            Assert.Throws<CommException>(() => m_unit.Factory.createDevice(desc));
        }

        [Fact]
        public void callsOnADisconnectedDeviceThrowAndASecondDisconnectIsHarmless()
        {
            Device dev = m_unit.open();
            dev.disconnect();
            dev.disconnect();
            Assert.False(dev.Connected);
            Assert.Throws<CommException>(() => dev.setName("x"));
            Assert.Throws<CommException>(() => dev.setParameter(KeyParameter.KEY_POST_ENABLE_ID, dev.getParameter(KeyParameter.KEY_POST_ENABLE_ID) + 1));
            // The unit is free again for the next client.
            Assert.Equal(0u, m_unit.findUnit().connected);
        }

        [Fact]
        public void keyParametersReachTheUnit()
        {
            Device dev = m_unit.open();
            dev.setParameter(KeyParameter.KEY_DESPILL_FINE_ID, 1.5f);
            // setParameterR fills a whole triple from one id. The loop after reopen expects 0.3 at
            // every id from MATTE_BLACK_BL to MATTE_BLACK_WH.
            dev.setParameterR(KeyParameter.KEY_MATTE_BLACK_BL_ID, 0.3f);
            // The colour pick sends the nine key colour ids in one call.
            List<KeyParameter> pick = new List<KeyParameter>();
            // Each id gets id / 100f, so every slot carries a distinct value; an id of 150, for
            // example, would carry 1.5.
            for (int id = KeyParameter.KEY_R_COLOR_BL_ID; id <= KeyParameter.KEY_B_COLOR_WH_ID; id++)
                pick.Add(new KeyParameter(id, id / 100f));
            dev.setParameters(pick);
            // Three different values in one triple are flattened to the first.
            dev.setParameters(new List<KeyParameter> { new KeyParameter(KeyParameter.KEY_YTOLERANCE_BL_ID, 0.2f), new KeyParameter(KeyParameter.KEY_YTOLERANCE_GA_ID, 0.4f), new KeyParameter(KeyParameter.KEY_YTOLERANCE_WH_ID, 0.6f) });
            // This is called with the BL id, and the check below expects its 0.2 at GA and WH
            // after reopen.
            dev.flatRegionParam(KeyParameter.KEY_YTOLERANCE_BL_ID);

            dev = m_unit.reopen(dev);
            Assert.Equal(1.5f, dev.getParameter(KeyParameter.KEY_DESPILL_FINE_ID));
            for (int id = KeyParameter.KEY_MATTE_BLACK_BL_ID; id <= KeyParameter.KEY_MATTE_BLACK_WH_ID; id++)
                Assert.Equal(0.3f, dev.getParameter(id));
            for (int id = KeyParameter.KEY_R_COLOR_BL_ID; id <= KeyParameter.KEY_B_COLOR_WH_ID; id++)
                Assert.Equal(id / 100f, dev.getParameter(id));
            for (int id = KeyParameter.KEY_YTOLERANCE_BL_ID; id <= KeyParameter.KEY_YTOLERANCE_WH_ID; id++)
                Assert.Equal(0.2f, dev.getParameter(id));
        }

        [Fact]
        public void resetAllBringsTheDefaultsBackAndTurnsTheMatteOff()
        {
            Device dev = m_unit.open();
            dev.setParameter(KeyParameter.KEY_KEYING_MODE_ID, KeyParameter.KEY_KEYING_MODE_LUMA);
            dev.setParameter(KeyParameter.KEY_GARBAGE_RIGHT_ID, 40f);
            dev.setAlphaMatte(true);
            // Starting at 0, with no flag set, means the assert sees only what resetToDefault
            // raises.
            Device.ParamsChangedType changed = 0;
            dev.ParamsChanged += (Device.ParamsChangedType _type) => changed = _type;

            dev.resetToDefault();
            // Reset reports Params alone, not DevFrmCfg or Presets.
            Assert.Equal(Device.ParamsChangedType.Params, changed);

            dev = m_unit.reopen(dev);
            Assert.Equal(KeyParameter.KEY_KEYING_MODE_CHROMA, dev.getParameter(KeyParameter.KEY_KEYING_MODE_ID));
            // The 40 written above is replaced by KEY_GARBAGE_MAX.
            Assert.Equal(KeyParameter.KEY_GARBAGE_MAX, dev.getParameter(KeyParameter.KEY_GARBAGE_RIGHT_ID));
            Assert.False(dev.getAlphaMatte());
        }

        [Fact]
        public void presetsAreSavedNamedAndLoaded()
        {
            Device dev = m_unit.open();
            dev.setParameter(KeyParameter.KEY_POST_BRIGHTNESS_ID, 1.25f);
            // 40 two-byte characters: the name is cut to 31 characters, 62 bytes.
            string longName = new string('\u00e9', 40);
            dev.savePreset(2, longName);
            // The name is read back without reopen, straight after the save.
            string name = dev.getPresetName(2);
            Assert.Equal(longName.Substring(0, 31), name);
            // The limit is checked in bytes, not characters.
            Assert.True(Encoding.UTF8.GetByteCount(name) <= 63);
            // An empty name is stored and read back empty, not refused.
            dev.savePreset(3, "");
            Assert.Equal("", dev.getPresetName(3));

            // Brightness is changed after the save, so loadPreset must restore the 1.25 held in
            // slot 2.
            dev.setParameter(KeyParameter.KEY_POST_BRIGHTNESS_ID, 0.5f);
            dev.loadPreset(2);
            Assert.Equal(1.25f, dev.getParameter(KeyParameter.KEY_POST_BRIGHTNESS_ID));

            // A slot the unit does not have is refused.
            Assert.Throws<CommException>(() => dev.loadPreset(10));
        }

        [Fact]
        public void theUnitsNameIsCutTo63BytesAndDiscoveryFollows()
        {
            Device dev = m_unit.open();
            string original = dev.Desc.name;
            dev.setName(new string('n', 70));
            // Seventy one-byte characters are cut to 63, and discovery reports the new name as
            // well.
            Assert.Equal(new string('n', 63), dev.Desc.name);
            Assert.Equal(dev.Desc.name, m_unit.findUnit().name);
            // Three-byte characters: 21 of them fill the 63 bytes, so no character is split.
            dev.setName(new string('\u20ac', 63));
            Assert.Equal(new string('\u20ac', 21), dev.Desc.name);
            Assert.Equal(dev.Desc.name, m_unit.findUnit().name);
            // Restores the name read at the start so the unit is left with it.
            dev.setName(original);
        }

        [Fact]
        public void inputsOutputsMatteAndNetworkSettings()
        {
            Device dev = m_unit.open();
            dev.setInputConfig(KeyCommCore.InputType.IT_HDMI, KeyCommCore.InputType.IT_VGA);
            dev.setOutputConfig(KeyCommCore.MatteDisplay.MD_PROGRAM, true);
            dev.setAlphaMatte(true);

            // Reopen makes every value below come from the unit.
            dev = m_unit.reopen(dev);
            KeyCommCore.InputType cam, bkg;
            dev.getInputConfig(out cam, out bkg);
            Assert.Equal(KeyCommCore.InputType.IT_HDMI, cam);
            Assert.Equal(KeyCommCore.InputType.IT_VGA, bkg);
            Assert.Equal(KeyCommCore.MatteDisplay.MD_PROGRAM, dev.getOutputMatteConfig());
            Assert.True(dev.getOutputMirrorConfig());
            Assert.True(dev.getAlphaMatte());

            // A second set of values is written, and the mirror flag is read back at once without
            // reopen. The matte is then turned off again.
            dev.setInputConfig(KeyCommCore.InputType.IT_SDI, KeyCommCore.InputType.IT_SDI);
            dev.setOutputConfig(KeyCommCore.MatteDisplay.MD_BOTH, false);
            Assert.False(dev.getOutputMirrorConfig());
            dev.setAlphaMatte(false);

            // An all-zero configuration is DHCP; any one static field makes it static.
            Assert.True(dev.getIPConfig().dhcpEnabled());
            KeyCommCore.IPConfig partlyStatic = new KeyCommCore.IPConfig();
            // In the byte order AddressCtrl uses, this gateway is 192.168.0.1.
            partlyStatic.ipGateway = 0x0100A8C0;
            Assert.False(partlyStatic.dhcpEnabled());
        }

        [Fact]
        public void hardwareStatusShowsTheUnitsVideoFormats()
        {
            Device dev = m_unit.open();
            KeyCommCore.VideoFormatDesc cam, bkg, output;
            dev.getVideoFormats(out cam, out bkg, out output);
            // All three formats are compared as text, so these checks rely on videoFormatToString
            // as well as on the unit reporting 1080i50.
            Assert.Equal("1080i50", KeyCommCore.videoFormatToString(cam));
            Assert.Equal("1080i50", KeyCommCore.videoFormatToString(bkg));
            Assert.Equal("1080i50", KeyCommCore.videoFormatToString(output));
        }

        [Fact]
        public void keyColourReferencesAndTheDetectedBackground()
        {
            Device dev = m_unit.open();
            KeyCommCore.ReferenceColors refs;
            dev.getRefColors(out refs);
            // The green reference comes first, then the blue one.
            Assert.True(refs.green_g > refs.green_r && refs.green_g > refs.green_b);
            Assert.True(refs.blue_b > refs.blue_r && refs.blue_b > refs.blue_g);

            KeyCommCore.BackgroundColor bkg;
            // The unit must report a background, and its green channel must be the largest of the
            // three.
            Assert.True(dev.findBackgroundColor(out bkg));
            Assert.True(bkg.g > bkg.r && bkg.g > bkg.b);
        }
    }
}
