/*
 * Keeps a fixed legal notice, in six language sections, as one string held in memory for the life
 * of the program. The notice is reached only through a static field on a static class. That class
 * has no methods, so callers read the field directly and get the whole multi-language text as a
 * single value. Picking one language or reformatting the text is up to the caller. Changing the
 * notice means editing the literal itself.
 */
namespace zalbera.app.configs.Legal
{
    /// <summary>
    /// Being static, this class cannot be created or inherited from; it only holds the text. Being
    /// internal, only code in the same assembly can see it, so moving the field elsewhere or
    /// renaming it only affects callers inside this assembly.
    /// </summary>
    internal static class DefaultPrivacyStatement
    {
        internal static string Text = @"Privacy Statement Regarding Internet Data ‎Collection

Last updated: 14 May 2020

Please note: Alternative versions are available below in - Deutsch, Français, Español, Italiano, and русский


1.    Overview

1.1    This Privacy Statement of Crestron Electronics, Inc., along with its subsidiaries and affiliates ‎ ‎(collectively “Crestron”) supplements Crestron's General Privacy Policy.  Please make sure you have also read this General ‎Privacy Policy located at http://www.vendor.example/legal/privacy-policy.

1.2    In particular, this Privacy Statement elaborates on Crestron's practices regarding the processing of end‐‎ users' personal data transmitted via the Internet from certain Crestron products and services.

‎2.‎    Certain Crestron Products Transmit End‐User Data

End-users may transmit personal data to Crestron or third parties via the Internet, through the use of ‎certain Crestron products, including: (a) Crestron Mobile Apps that are loaded onto end‐user mobile ‎devices, (b) Cloudware products, such as Crestron Fusion and XiO Cloud, and (c) hardware Devices, ‎such as Crestron 3‐Series processors and TSW‐x60 Touch Screens.  The end‐user personal data which may be collected and/or transmitted by these Crestron products is detailed below.

‎3.‎    Legal Basis for Processing Personal Data

3.1    Personal Data will be processed in accordance with the legal grounds set forth in Crestron's General ‎ Privacy Policy.

3.2    Personal Data referenced in this Privacy Statement may be processed for purposes of Crestron's ‎performance of an agreement or obligation, or for the exercise of its legitimate interests.  When you  download, purchase, and/or register Crestron Mobile Apps, Crestron Cloudware, or Crestron Devices, you ‎ consent to the transfer of your personal data as described in this Privacy Statement, which may be updated by Crestron from time to time, with the latest version available at:‎ https://www.vendor.example/legal‐data‐collection‐privacy.

3.3    When you download a Crestron Mobile App, you also consent to the Terms of Use for Crestron Mobile ‎ Apps, which may be updated by Crestron from time to time, with the latest version available at:‎ https://www.vendor.example/legal‐mobile‐apps‐tou.

‎4.‎    Crestron Authorized Integrators May Collect Additional Data

4.1    Crestron controlled systems may be programmed by third party Crestron authorized integrators such as Crestron dealers and/or ‎Crestron service providers, retained directly by end‐user customers to provide a customized experience for these end‐‎user customers to meet their individual needs.  These authorized integrators may program end-user customer systems to collect or transmit data in a manner that may not be listed in this Privacy Statement, based on the‎ arrangements made directly between the end‐user and his authorized integrator and/or service‎ provider.  Crestron does not limit the ability of authorized integrators and/or service providers to ‎program Crestron controlled systems to transmit additional information over the Internet or to collect ‎additional data.

4.2    Note that in addition to collecting additional information through custom programming, Crestron and Crestron authorized integrators are also able to gather information from Monitored Residential Systems as described below.

‎5.‎    Data Collection by Crestron Mobile Apps

5.1    Crestron Mobile Apps may be preloaded on devices distributed by or on behalf of Crestron or may be ‎ downloaded and installed from a third‐party application distribution channel such as, the Apple iTunes App Store, Google Play Store, and the Microsoft Windows Phone Store.  The type of ‎ information collected by Crestron Mobile Apps which may include personal data is detailed below.

5.2    Crestron App, Crestron Beacon ‎Setup Pro, Crestron Home, Crestron Home Beacon Setup, Crestron Mobile, Crestron Mobile Pro, Crestron PinPoint, Crestron Pyng, Crestron Zūm, Mobile G, and Mobile Pro G, may collect ‎Mobile App registration information, which may contain personal data: (a) IP address associated with the mobile device; and (b) email address.

5.3    Crestron Home and Crestron Pyng each require an end-user to create a myCrestron account as described below.

5.4    Crestron PinPoint may also transmit the location of Crestron Pinpoint Mobile App user within a ‎ building utilizing Crestron Pinpoint beacons, when these features are activated.

‎6.‎    Data Collection by Crestron Cloudware Products

Crestron Cloudware products require a continuous connection to the Internet to function and when ‎connected to the Internet, continuously upload and download information from connected devices to ‎ Crestron's cloud-based storage.  As used below, “Contact Information” means name, title, ‎postal address, email address, and phone number.

6.1    Crestron Fusion

Crestron Fusion Cloud may collect the following information which may contain personal data: (a) Contact Information for account; (b) “Connected Device Information” for the control processor and all devices connected to the Crestron processor including IP/network address, MAC address, device name/model/serial number, and software/firmware version; (c) “Approximate ‎Geographic Location” based on latitude/longitude or postal ‎code; (d) “License Information” including applicable Crestron and third party cloudware/software licenses and subscription details; (e) “Meeting Scheduling Information” including, meeting date, time, subject, ‎location, call-in information, invitees, and attendees; (f) “Contact Information for meeting invitees/attendees; (g) “System Status Information” including online status, reboot data, and software diagnostic events; and (h) “Device-Level Events Log” including keystrokes, commands received, detected environmental conditions, and data being transmitted and received by Crestron devices on their associated local area networks.

6.2    Crestron Hosted Scheduling Cloudware

Crestron Hosted Cloudware may collect the following information (as defined above) which may contain personal data: (a) Contact Information for account; (b) Connected Device Information for the touch screen (or control processor); (c) Approximate ‎Geographic Location; (d) License Information; (e) Meeting Scheduling Information; and (f) Contact Information for meeting invitees/attendees.

6.3    XiO Cloud

6.3.1    XiO Cloud may collect the following information (as defined above) which may contain personal data: (a) Contact Information for account; (b) Connected Device Information for the control processor and all devices connected to the Crestron processor; (c) Approximate ‎Geographic Location; (d) License Information; (e) System Status Information; and (f) Device-Level Events Log including keystrokes, commands received, detected environmental conditions, number of people detected in a local area, and data being transmitted and received by Crestron devices on their associated local area networks.

6.3.2    In addition, XiO Cloud may collect the following additional information which may contain personal data: (a) Screen Scrape Images from connected touchscreens; and (b) Room Audio Parameters including settings for audio signal processing such as acoustical echo cancellation.

‎7.‎    Data Collection by Crestron Devices

Certain Crestron devices, including some categories of processors and touch screens, automatically ‎transmit certain information when installed and connected to the Internet and some of these devices can be enabled to transmit additional information.

‎7.1‎    Crestron 3‐Series and 4-Series Processors

7.1.1    Crestron 3‐Series and 4-Series control processors will automatically attempt to establish Internet communication with Crestron as described above.  Such processors include, but may not be limited to, the following: (a) AV3; (b) CP3 and CP3N; (c) CP4, CP4N, and CP4-R; (d) DIN‐AP3 and DIN‐AP3MEX; (e) FT‐TSC600; (f) MC3 and RMC3; (g) MC4 and MC4-R; (h) PRO3; (i) TPCS‐4SMD; (j) VC-4 (virtual device); and (k) ZUM-FLOOR-HUB.

7.1.2    Once connected to the Internet, via an Internet service provider, these control processors may automatically and periodically report the following Connected Device Information for that control processor: (a) IP/network address; (b) MAC address; (c) device name/model/serial number; and (d) software/firmware version.

7.1.3    Each of these control processors can be registered (or claimed) by or on behalf of an end-user.  Once registered (or claimed), the Crestron 3‐Series or 4-Series control processor ‎may periodically upload additional information to Crestron and the Crestron dealer associated with that end-user.  This additional information (as defined above) may include personal data: (a) Connected Device Information for all devices connected to the Crestron processor; (b) Approximate ‎Geographic Location; (c) System Status Information including online status, reboot data, and software diagnostic events; and (d) Device-Level Events Log including keystrokes, commands received, detected environmental conditions, and data being transmitted and received by Crestron devices on their associated local area networks.

7.1.4    In addition, after registration, the Crestron 3‐Series or 4-Series control processor may  periodically upload the following information to Crestron and the Crestron dealer associated with that end-user, which may contain personal data: (e) “Configuration Data” including connected devices, room names, device names, scene settings, and associations‎ between buttons and device functions, in source code format.

7.1.5    After registration, The data that is uploaded to Crestron from the Crestron 3‐Series and 4-Series control processors will also be available to the Crestron dealer associated with the end-user.

‎7.2‎    Monitored Residential Systems

7.2.1    Certain Crestron residential systems are controlled by the Crestron Pyng Hub, Crestron 3-Series, or Crestron 4-Series control processors that are running the Crestron Pyng or Crestron Home operating systems (“Monitored Residential System”).

7.2.2    Once connected to the Internet, via an Internet service provider, a Monitored Residential System may automatically and periodically report the following information (as defined above) which may include personal data to Crestron: (a) Connected Device Information for the control processor and all devices connected to the Crestron processor; (b) Approximate ‎Geographic Location; (c) System Status Information; (d) Device-Level Events Log; and (e) Configuration Data.

7.2.3    Each Monitored Residential System can be registered (or claimed) by or on behalf of an end-user.  Once registered (or claimed), the Crestron dealer associated with each end-user can access the information, listed above, via an online dashboard that provides a comprehensive status update of the Monitored Residential System at a single glance.  This Crestron dealer also has access to a robust suite of analytics tools including SMS text alerts, email alerts, and customizable widgets that provide insight into how the Monitored Residential System is performing and being used.

7.3    Crestron Mercury Tabletop Conference System

7.3.1    A Crestron Mercury Tabletop Conference System will automatically attempt to establish Internet ‎communication with Crestron and other third-party servers.

7.3.2    Once connected to the Internet, via an Internet service provider, the Crestron Mercury Tabletop ‎Conference System will periodically upload the following information (as defined above) which may include personal data to Crestron: (a) Connected Device Information for the conference system and all devices connected to the conference system; (b) ‎Approximate Geographic Location; (c) License Information; and (d) System Status Information.

7.3.3    When connected to the Internet as described above, the Crestron Mercury Tabletop‎ Conference System will periodically upload the following additional information which may include personal data to Crestron: (e) “Conference Call Settings” including SIP address Conference ID, and access code; and (f) “Third Party Authentication Information” including tokenized user ID, tokenized user email address, and tokenized user password.

7.3.4    Note that Crestron DOES NOT have any access to either conference call audio or room audio from the Crestron Mercury Tabletop Conference System.

7.4‎    Crestron Touch Screens and Handheld Remotes

7.4.1     Crestron Touch Screens and Handheld Remotes that automatically attempt to establish Internet ‎ communication with Crestron and other third party servers include, but may not be limited to: (a) ‎TSW‐552, (b) TSW‐752, (c) TSW‐1052, (d) TSW‐560, (e) TSW‐760, (f) TSW‐1060, and (g) TSR‐310.

7.4.2    Once connected to the Internet, via your Internet service provider, the Crestron Touch Screens and ‎ Handheld Remotes will periodically upload the following information (as defined above) which may include personal data to Crestron: (a) Connected Device Information for the Crestron Touch Screen or ‎ Handheld Remote; (b) ‎Approximate Geographic Location; (c) System Status Information; and (d) Third Party Authentication Information.

7.4.3    When connected to the Internet as described above, the Crestron Touch Screens and ‎ Handheld Remotes will periodically upload the following additional information which may include personal data to Crestron: (e) “Personal Preferences”, such as favorite TV channels.

7.4.4    When speech recognition features on these devices are activated, raw voice data and translated text ‎ files are transmitted to Google, and the processing thereof is subject to the “Google APIs Terms of ‎ Service” and the “Google Privacy Policy”, located at: https://developers.google.com/terms/, and https://www.google.com/policies/privacy/.

‎8.‎    myCrestron – Dynamic Domain Name Service

Remote access to an end-user Crestron system connected to the Internet may require you to create a myCrestron account.  This myCrestron account furnishes a Crestron system with friendly name URL to enable constant remote access no matter how often an ISP changes your IP address.  When you create a myCrestron account,‎ Crestron will collect and store your email address and the URL associated with your Crestron system.  From that point forward, your email address may be used for communications from Crestron regarding ‎your Crestron system and associated Crestron products and services.

9.‎    Data Collected by Third Party Service Providers

‎9.1‎    Third Party Add‐On Content Provided by Crestron

Crestron may make available to its end‐users, certain third-party add‐on features or content that can ‎provide an enhanced experience, including but not limited to, Internet weather and Internet radio.  Use of these ‎features or content may provide end‐user information, such as Approximate Geographic Location or IP ‎address to these third-party providers.

‎9.2‎    Data Collected by Third Parties that Require a Separate End‐User ‎Account

9.2.1    The use of certain third-party services, including apps, software, servers, and communication networks, for example, Amazon Alexa, AppSpace, EMS, Gingco, Google Voice, ‎Kaptivo, Microsoft Teams Video, New Wave, NFS-Rendezvous, Robin Powered, SharingCloud, Skype for Business, Sonos Controller, Space Connect, SpaceIQ, Teem, or Zoom Rooms, on a Crestron device, requires the end‐user to have an active account with that third party.  In order to allow the use of such third-party apps by a Crestron device or service, Crestron collects and stores the ‎end‐user profile and/or account information, which is required for third party authentication, and ‎transmits that information to the third party.  (See definition above for Third Party Authentication Information).

9.2.2    Third party apps may also collect and use personal data about end‐users and their use of these apps, ‎ subject to their own privacy policies, which are not under the control of Crestron.  In addition, third ‎ party apps and software may be associated with certain third-party devices that may collect additional ‎information, such as for example, user handwriting and video.

‎10.‎    Purposes for Which Crestron Processes Your Personal Data

10.1    Crestron will process the personal data collected by its products and services in order to: (a) provide ‎services, (b) improve system functionality and performance, and (c) gather troubleshooting and configuration backup information.  Crestron will also process this personal data to assess system ‎efficiency and to offer improvements and personalized options in order to enhance the end‐user ‎experience, including the provision of certain system functionality, such as weather reporting, and local ‎TV station listings.

10.2    Crestron employees, contractors, service providers and affiliates, have supervised access to your ‎personal data as required to provide services, troubleshoot your system and monitor our servers for ‎technical problems.

10.3    Crestron may share your aggregated and anonymous personal data for a variety of purposes, including ‎marketing and improvement of Crestron products and services.  This aggregated and anonymous personal data cannot be linked back to you.

10.4    Except as described herein, we will only provide your personal data collected by Crestron to a third ‎ party, other than your authorized integrator, to the extent authorized by applicable data protection ‎and privacy laws and regulations; if required to do so by law; or in the good‐faith belief that such ‎action is necessary to comply with laws or respond to a court order, subpoena, or search warrant.

‎11.‎    How Long Crestron Will Store Your Information?

11.1    Crestron will store the information collected by (a) Mobile Apps, (b) Cloudware Products; and (c) Crestron Devices until Crestron deletes or edits it in response to your request or for as long as you remain a customer of the associated Crestron products and ‎services.  Because of the way Crestron maintains its server data, after your information is deleted, ‎back-up copies may linger for some time before they are deleted.

11.2    In addition, Crestron may store your information as long as is required to resolve disputes, establish legal defenses, conduct audits, pursue legitimate business purposes, enforce our agreements and comply with applicable laws.

‎12.‎    Your Rights as Data Subject

12.1    Please consult our General Privacy Policy to understand your rights and how you can exercise them.

12.2    If our processing of your personal data is based upon consent, you have the right to revoke your ‎consent at any time.  Please however know that opting out of data processing will prevent Cloudware ‎and certain Crestron mobile apps from functioning and may limit the available features and support ‎for other Crestron devices and mobile apps.

‎13.‎    Contact Crestron

If you have any questions or concerns regarding a Crestron product or this Privacy Statement or wish ‎ to opt out of data collection or delete your data, please contact Crestron at any of the following.

Via e-mail: support@vendor.example

Via post: ‎

The Americas: ‎
Crestron Electronics, Inc.‎
‎1 Example Drive‎
Exampleton, NJ 00000 USA

EMEA:
Crestron Europe BV
Voorbeeldstraat 1,
‎1000 Voorbeeld, Belgium
VAT No. BE0000.000.000

ANZ: 
Crestron ANZ PTY LIMITED
Level 1, 1 Sample Street, ‎
Sampleville NSW 0000, Australia

Asia:
Crestron Singapore Pte. Ltd.
1 Example Road
#00-01 & #00-02
Sample Building
Singapore 000000

Via phone: ‎

Please visit www.vendor.example to find the phone number for Crestron support in your region.


--------------------------------------------------------------------------------------------------------------------

Deutsch 

--------------------------------------------------------------------------------------------------------------------

Datenschutzerklärung zur Erhebung von Daten im Internet

Letzte Aktualisierung: 14. Mai 2020


1.    Übersicht

1.1    Diese Datenschutzerklärung von Crestron Electronics, Inc. sowie ihrer Tochtergesellschaften und verbundenen Unternehmen (zusammen „Crestron“) ergänzt Crestrons Allgemeine Datenschutzrichtlinie. Bitte stellen Sie sicher, dass Sie auch diese Allgemeine Datenschutzrichtlinie unter http://www.vendor.example/legal/privacy-policy gelesen haben.

1.2    In dieser Datenschutzerklärung werden insbesondere Crestrons Praktiken zur Verarbeitung personenbezogener Daten von Endnutzern, die von bestimmten Crestron-Produkten und Dienstleistungen über das Internet übermittelt werden, erläutert.

2.    Bestimmte Crestron-Produkte übermitteln Endnutzerdaten

Endnutzer können personenbezogene Daten über das Internet mithilfe bestimmter Crestron-Produkte an Crestron oder Dritte übermitteln, wie unter anderem über: (a) Crestron Mobile Apps, die auf Endnutzer-Mobilgeräte geladen werden, (b) Cloudware-Produkte, wie Crestron Fusion und XiO Cloud, und (c) Hardware-Geräte, wie Crestron 3er Serien-Prozessoren und TSW‐x60-Touchscreens. Die personenbezogenen Endnutzerdaten, die durch diese Crestron-Produkte erhoben und/oder übermittelt werden können, werden nachfolgend angegeben.

3.    Rechtsgrundlage für die Verarbeitung personenbezogener Daten

3.1    Personenbezogene Daten werden gemäß den Rechtsgrundlagen verarbeitet, die in Crestrons Allgemeiner Datenschutzrichtlinie vorgesehen werden.

3.2    Die in dieser Datenschutzerklärung vorgesehenen personenbezogenen Daten können zur Erfüllung eines Vertrags oder einer Verpflichtung von Crestron oder zur Ausübung ihrer berechtigten Interessen verarbeitet werden. Wenn Sie Crestron Mobile Apps, Crestron-Cloudware oder Crestron-Geräte herunterladen, kaufen und/oder sich dafür registrieren, stimmen Sie der Übermittlung Ihrer personenbezogenen Daten gemäß dieser Datenschutzerklärung zu, die von Zeit zu Zeit von Crestron aktualisiert werden kann, wobei die letzte Version unter folgendem Link eingesehen werden kann: https://www.vendor.example/legal‐data‐collection‐privacy.

3.3    Wenn Sie eine Crestron Mobile App herunterladen, stimmen Sie auch den Nutzungsbedingungen für Crestron Mobile Apps zu, die von Zeit zu Zeit von Crestron aktualisiert werden können, wobei die letzte Version unter folgendem Link eingesehen werden kann: https://www.vendor.example/legal‐mobile‐apps‐tou.

4.    Autorisierte Crestron-Integratoren können zusätzliche Daten erheben

4.1    Von Crestron kontrollierte Systeme können von externen, von Crestron autorisierten Integratoren wie Crestron-Händler und/oder von Crestron-Dienstleistern programmiert werden, die von Endnutzer-Kunden direkt mit der Bereitstellung einer kundenspezifischen Erfahrung für diese Endnutzer-Kunden beauftragt werden, um ihre individuellen Anforderungen zu erfüllen. Diese autorisierten Integratoren können Endnutzer-Kundensysteme anhand von Vereinbarungen, die direkt zwischen dem Endnutzer und seinem autorisierten Integrator und/oder Dienstleister geschlossen werden, so programmieren, dass sie Daten auf eine Weise erheben oder übermitteln, die in dieser Datenschutzerklärung nicht vorgesehen ist. Crestron beschränkt die autorisierten Integratoren und/oder Dienstleister in Bezug auf die Programmierung der von Crestron kontrollierten Systeme zur Übermittlung zusätzlicher Informationen über das Internet oder zur Erhebung zusätzlicher Daten nicht.

4.2    Beachten Sie, dass Crestron und autorisierte Crestron-Integratoren nicht nur zusätzliche Informationen durch benutzerdefinierte Programmierung erfassen, sondern auch Informationen von überwachten Wohnsystemen erfassen können, wie unten beschrieben.

5.    Datenerhebung durch Crestron Mobile Apps

5.1    Crestron Mobile Apps können auf Geräten, die von oder für Crestron vertrieben werden, bereits installiert sein oder von einem Vertriebskanal einer Drittanbieteranwendung heruntergeladen und installiert werden, wie zum Beispiel über den Apple iTunes App Store, den Google Play Store und den Microsoft Windows Phone Store. Die Art der Daten, die von den Crestron Mobile Apps erhoben werden und die personenbezogene Daten umfassen können, wird nachfolgend angegeben.

5.2    Crestron App, Crestron Beacon Setup Pro, Crestron Home, Crestron Home Beacon Setup, Crestron Mobile, Crestron Mobile Pro, Crestron PinPoint, Crestron Pyng, Crestron Zūm, Mobile G und Mobile Pro G können Registrierungsinformationen für die Mobile App sammeln, die personenbezogene Daten enthalten könnten: (a) IP-Adresse des Mobilgeräts; und (b) E-Mail-Adresse.

5.3    Crestron Home und Crestron Pyng verlangen beide von einem Endnutzer die Einrichtung eines myCrestron-Kontos, wie nachfolgend erläutert.

5.4    Crestron PinPoint kann auch den Standort der Nutzer der Crestron Pinpoint Mobile App innerhalb eines Gebäudes mithilfe von Crestron-Pinpoint-Beacons übermitteln, wenn diese Funktionen aktiviert wurden.

6.    Datenerhebung durch Crestron-Cloudware-Produkte

Crestron-Cloudware-Produkte erfordern eine ständige Verbindung mit dem Internet, um zu funktionieren und, wenn sie mit dem Internet verbunden sind, ständig Informationen von verbundenen Geräten auf Crestrons cloudbasierten Speicher hoch- oder herunterzuladen.  Wie unten verwendet, bedeutet „Kontaktinformationen“ Name, Titel, Postanschrift, E-Mail-Adresse und Telefonnummer.

6.1    Crestron Fusion

Crestron Fusion Cloud kann die folgenden Informationen erfassen, die personenbezogene Daten enthalten können: (a) Kontaktinformationen für Konto; (b) „Informationen zu verbundenen Geräten“ für den Steuerprozessor und alle mit dem Crestron-Prozessor verbundenen Geräte, einschließlich IP-/Netzwerkadresse, MAC-Adresse, Gerätename/Modell/Seriennummer und Software-/Firmware-Version; (c) „ungefähre geografische Lage“ basierend auf Breiten-/Längengrad oder Postleitzahl; (d) „Lizenzinformationen“, einschließlich anwendbarer Cloudware-/Softwarelizenzen von Crestron und Drittanbietern sowie Abonnementdetails; (e) „Informationen zur Sitzungsplanung“, einschließlich Datum, Uhrzeit, Betreff, Ort, wie man auf die Verbindung zugreift, eingeladene Personen und Teilnehmer; (f) Kontaktinformationen für eingeladene Personen/Teilnehmer der Besprechung; (g) „Systemstatusinformationen“, einschließlich Online-Status, Neustartdaten und Software-Diagnoseereignissen; und (h) „Ereignisprotokoll auf Geräteebene“, einschließlich Tastenanschlägen, empfangenen Befehlen, erkannten Umgebungsbedingungen und Daten, die von Crestron-Geräten in ihren zugeordneten lokalen Netzwerken gesendet und empfangen werden.

6.2    Crestron Hosted Scheduling Cloudware

Crestron Hosted Cloudware kann die folgenden Informationen (wie oben definiert) sammeln, die personenbezogene Daten enthalten können: (a) Kontaktinformationen für Konto; (b) Informationen zu verbundenen Geräten für den Touchscreen (oder den Steuerungsprozessor); (c) ungefähre geografische Lage; (d) Lizenzinformationen; (e) Informationen zur Sitzungsplanung; und (f) Kontaktinformationen für eingeladene Personen/Teilnehmer der Besprechung.

6.3    XiO Cloud

6.3.1    XiO Cloud kann die folgenden Informationen (wie oben definiert) sammeln, die personenbezogene Daten enthalten können: (a) Kontaktinformationen für Konto; (b) Informationen zu verbundenen Geräten für den Steuerprozessor und alle mit dem Crestron-Prozessor verbundenen Geräte; (c) ungefähre geografische Lage; (d) Lizenzinformationen; (d) Informationen zur Sitzungsplanung, einschließlich Datum, Uhrzeit, Betreff, Ort, wie man auf die Verbindung zugreift, eingeladene Personen und Teilnehmer; (e) Systemstatusinformationen; und (f) Ereignisprotokoll auf Geräteebene, einschließlich Tastenanschlägen, empfangenen Befehlen, erkannten Umgebungsbedingungen, Anzahl der in einem Gebiet entdecken Personen, und Daten, die von Crestron-Geräten in ihren zugeordneten lokalen Netzwerken gesendet und empfangen werden.

6.3.2    Darüber hinaus kann XiO Cloud die folgenden zusätzlichen Informationen sammeln, die personenbezogene Daten enthalten können: (a) Bildschirm-Scrape-Bilder von verbundenen Touchscreens; und (b) Raumaudioparameter, einschließlich Einstellungen für die Audiosignalverarbeitung, wie beispielsweise die akustische Echokompensation. 

7.    Datenerhebung durch Crestron-Geräte

Bestimmte Crestron-Geräte, einschließlich einiger Kategorien von Prozessoren und Touchscreens, übermitteln automatisch bestimmte Informationen, wenn Sie installiert werden und mit dem Internet verbunden sind, und einige dieser Geräte können freigeschaltet werden, um zusätzliche Informationen zu übertragen.

‎7.1‎    Crestron 3er und 4er Serien-Prozessoren

7.1.1    Die Steuerprozessoren der Crestron 3er und 4er Serie versuchen automatisch, die oben beschriebene Internetkommunikation mit Crestron herzustellen. Solche Prozessoren umfassen, ohne darauf beschränkt zu sein, folgende: (a) AV3; (b) CP3 und CP3N; (c) CP4, CP4N, und CP4-R; (d) DIN-AP3 und DIN-AP3MEX; (e) FT-TSC600; (f) MC3 und RMC3; (g) MC4 und MC4-R; (h) PRO3; (i) TPCS-4SMD; (j) VC-4 (virtuelle Geräte); und (k) ZUM-FLOOR-HUB.

7.1.2    Sobald diese Steuerprozessoren über einen Internetdienstanbieter mit dem Internet verbunden sind, können sie automatisch und regelmäßig die folgenden Informationen zu verbundenen Geräten für diesen Steuerprozessor melden: (a) IP-/Netzwerkadresse; (b) MAC-Adresse; (c) Gerätename/Modell/Seriennummer; und (d) Software-/Firmware-Version.

7.1.3    Jeder dieser Steuerprozessoren kann von oder im Auftrag eines Endnutzers registriert (oder beansprucht) werden. Nach der Registrierung (oder Inanspruchnahme) kann der Steuerprozessor der Crestron 3er oder 4er Serie in regelmäßigen Abständen zusätzliche Informationen an Crestron und den Crestron-Händler hochladen, der diesem Endnutzer zugeordnet ist. Diese zusätzlichen Informationen (wie oben definiert) können personenbezogene Daten enthalten: (a) Informationen zu verbundenen Geräten für alle Geräte, die an den Crestron-Prozessor angeschlossen sind; (b) ungefähre geografische Lage; (c) Systemstatusinformationen, einschließlich Online-Status, Neustartdaten und Software-Diagnoseereignisse; und (d) Ereignisprotokoll auf Geräteebene, einschließlich Tastenanschlägen, empfangenen Befehlen, erkannten Umgebungsbedingungen und Daten, die von Crestron-Geräten in ihren zugeordneten lokalen Netzwerken gesendet und empfangen werden.

7.1.4    Nach der Registrierung kann der Steuerprozessor der Crestron 3er oder 4er Serie außerdem regelmäßig die folgenden Informationen an Crestron und den Crestron-Händler hochladen, der diesem Endnutzer zugeordnet ist, und möglicherweise personenbezogene Daten enthalten: (e) „Konfigurationsdaten“, einschließlich angeschlossene  Geräte, Raumnamen, Gerätenamen, Szeneneinstellungen und Verknüpfungen zwischen Tasten und Gerätefunktionen im Quellcode-Format.

7.1.5    Nach der Registrierung stehen die Daten, die von den Steuerprozessoren der Crestron 3er und 4er Serie zu Crestron hochgeladen werden, auch dem Crestron-Händler zur Verfügung, der dem Endnutzer zugeordnet ist.

‎7.2‎    Überwachte Wohnsysteme

7.2.1    Bestimmte Crestron-Wohnsysteme werden von Crestron Pyng Hub, den Steuerprozessoren der Crestron 3er Serie oder Crestron 4er Serie gesteuert, auf denen die Betriebssysteme Crestron Pyng oder Crestron Home ausgeführt werden („überwachtes Wohnsystem“).

7.2.2    Sobald eine Verbindung zum Internet über einen Internetdienstanbieter besteht, kann ein überwachtes Wohnsystem Crestron automatisch und in regelmäßigen Abständen die folgenden Informationen (wie oben definiert) übermitteln, die personenbezogene Daten enthalten können: (a) Informationen zu verbundenen Geräten für den Steuerprozessor und alle mit dem Crestron-Prozessor verbundenen Geräten; (b) ungefähre geografische Lage; (c) Systemstatusinformationen; (d) Ereignisprotokoll auf Geräteebene; und (e) Konfigurationsdaten.

7.2.3    Jedes überwachte Wohnsystem kann von oder im Auftrag eines Endnutzers registriert (oder in Anspruch genommen) werden. Nach der Registrierung (oder Inanspruchnahme) kann der Crestron-Händler, der jedem Endnutzer zugeordnet ist, über ein Online-Dashboard auf die oben aufgeführten Informationen zugreifen, was eine umfassende Statusaktualisierung des überwachten Wohnsystems auf einen Blick bietet. Dieser Crestron-Händler hat auch Zugriff auf eine starke Palette von Analysetools, einschließlich SMS-Textwarnungen, E-Mail-Warnungen und anpassbaren Widgets, die Einblicke in die Leistung und Verwendung des überwachten Wohnsystems bieten.

7.3    Crestron Mercury Tabletop Conference System

7.3.1    Ein Crestron Mercury Tabletop Conference System wird automatisch versuchen, eine Internetverbindung mit Crestron oder anderen Servern Dritter herzustellen.

7.3.2    Sobald das Crestron Mercury Tabletop Conference System über einen Internetdienstanbieter mit dem Internet verbunden ist, lädt es regelmäßig die folgenden Informationen (wie oben definiert) hoch, die personenbezogene Daten enthalten können: (a) Informationen zu verbundenen Geräten für das Konferenzsystem und alle an das Konferenzsystem angeschlossenen Geräte; (b) ungefähre geografische Lage; (c) Lizenzinformationen; und (d) Systemstatusinformationen.

7.3.3    Wenn das Crestron Mercury Tabletop Conference System wie oben beschrieben mit dem Internet verbunden ist, lädt es in regelmäßigen Abständen die folgenden zusätzlichen Informationen, die möglicherweise personenbezogene Daten enthalten, zu Crestron hoch: (e) „Einstellungen für Konferenzgespräche“, einschließlich SIP-Adresse, Konferenz-ID und Zugangscode; und (f) „Authentifizierungsinformationen von Drittanbietern“, einschließlich der mit einem Token versehenen Benutzer-ID, der mit einem Token versehenen Benutzer-E-Mail-Adresse und des mit einem Token versehenen Benutzerkennworts.

7.3.4    Beachten Sie, dass Crestron über das Crestron Mercury Tabletop Conference System KEINEN Zugriff auf Audio für Konferenzgespräche oder Raumaudio hat.

7.4    Crestron-Touchscreens und Handheld-Fernbedienungen

7.4.1    Crestron-Touchscreens und Handheld-Fernbedienungen, die automatisch versuchen, eine Internetkommunikation mit Crestron und anderen Servern von Drittanbietern herzustellen, umfassen unter anderem: (a) TSW-552, (b) TSW-752, (c) TSW-1052, (d) TSW-560, (e) TSW-760, (f) TSW-1060 und (g) TSR-310.

7.4.2     Sobald Sie über Ihren Internetdienstanbieter mit dem Internet verbunden sind, laden die Crestron-Touchscreens und Handheld-Fernbedienungen in regelmäßigen Abständen die folgenden Informationen (wie oben definiert) hoch, die personenbezogene Daten enthalten können: (a) Informationen zu verbundenen Geräten für den Crestron-Touchscreen oder Handheld-Fernbedienung; (b) ungefähre geografische Lage; (c) Systemstatusinformationen; und (d) Authentifizierungsinformationen von Dritten.

7.4.3    Wenn Sie wie oben beschrieben mit dem Internet verbunden sind, laden die Crestron-Touchscreens und Handheld-Fernbedienungen in regelmäßigen Abständen die folgenden zusätzlichen Informationen, die möglicherweise personenbezogene Daten enthalten, zu Crestron hoch: (e) „Persönliche Einstellungen“, z. B. Lieblingsfernsehkanäle.

7.4.4    Wenn Spracherkennungsfunktionen auf diesen Geräten aktiviert sind, werden Sprachrohdaten und übersetzte Textdateien an Google übermittelt und ihre Verarbeitung unterliegt den „Nutzungsbedingungen von Google für APIs“ und der „Google-Datenschutzerklärung“, die unter folgenden Links verfügbar sind: https://developers.google.com/terms/ und https://www.google.com/policies/privacy/.

8.    myCrestron – Dynamic Domain Name Service

Für den Remotezugriff auf ein Crestron-Endnutzersystem, das mit dem Internet verbunden ist, müssen Sie möglicherweise ein myCrestron-Konto erstellen. Dieses myCrestron-Konto stellt ein Crestron-System mit einer benutzerfreundlichen Namens-URL bereit, um einen ständigen Fernzugriff zu ermöglichen, unabhängig davon, wie oft ein ISP Ihre IP-Adresse ändert. Wenn Sie ein myCrestron-Konto einrichten, erhebt und speichert Crestron Ihre E-Mail-Adresse und die URL, die mit Ihrem Crestron-System verbunden ist. Ab diesem Zeitpunkt kann Ihre E-Mail-Adresse für Kommunikationen von Crestron bezüglich Ihres Crestron-Systems und Ihrer verbundenen Crestron-Produkte und Dienstleistungen genutzt werden. 

9.    Von externen Dienstleistungsanbietern erhobene Daten

9.1    Von Crestron bereitgestellter Add-On-Inhalt Dritter

Crestron kann seinen Endnutzern bestimmte Add-On-Funktionen oder -Inhalte Dritter zur Verfügung stellen, die eine bessere Erfahrung bieten können, wie unter anderem Internet-Wetter und Internet-Radio.  Durch die Nutzung dieser Funktionen oder Inhalte können diesen externen Anbietern Endnutzerinformationen bereitgestellt werden, wie die ungefähre geografische Lage oder die IP-Adresse.

9.2    Von Dritten erhobene Daten, die ein separates Endnutzerkonto erfordern

9.2.1    Die Nutzung bestimmter Dienste von Drittanbietern, einschließlich Apps, Softwareprogramme, Servern, und Kommunikationsnetzwerke, von Drittanbietern, zum Beispiel Amazon Alexa, AppSpace, EMS, Gingco, Google Voice, Kaptivo, Microsoft Teams Video, New Wave, NFS-Rendezvous, Robin Powered, SharingCloud, Skype for Business, Sonos Controller, Space Connect, SpacelQ, Teem oder Zoom Rooms, auf einem Crestron-Gerät erfordert, dass der Endnutzer ein aktives Konto bei dem jeweiligen Drittanbieter hat. Um die Nutzung dieser Drittanbieter-Apps auf einem Crestron-Gerät oder mit einem Dienst von Crestron zu ermöglichen, erhebt und speichert Crestron die Endnutzerprofile und/oder Kontoinformationen, die für die Drittanbieter-Authentifizierung erforderlich sind, und übermittelt diese Informationen an den Drittanbieter. (Siehe obige Definition für Authentifizierungsinformationen von Drittanbietern).

9.2.2    Drittanbieter-Apps können gemäß ihren eigenen Datenschutzrichtlinien, über die Crestron keine Kontrolle hat, auch personenbezogene Daten über Endnutzer und ihre Nutzung dieser Apps erheben und nutzen. Außerdem können Drittanbieter-Apps und -Software auch mit bestimmten Drittanbieter-Geräten verbunden sein, die zusätzliche Informationen erheben können, wie zum Beispiel Nutzer-Handschrift und Video.

10.    Zwecke, für die Crestron Ihre personenbezogenen Daten verarbeitet

10.1    Crestron verarbeitet die von seinen Produkten und Dienstleistungen erhobenen personenbezogenen Daten, um: (a) Dienstleistungen bereitzustellen, (b) die Systemfunktionalität und -leistung zu verbessern und (c) Fehlerbehebungen und Konfigurations-Sicherungsinformationen zu erfassen. Crestron wird diese personenbezogenen Daten auch verarbeiten, um die Systemeffizienz zu bewerten und um Verbesserungen und personalisierte Optionen anzubieten, um die Endnutzererfahrung zu verbessern, einschließlich der Bereitstellung bestimmter Systemfunktionen, wie Wetterbericht und örtliche TV-Kanallisten.

10.2    Crestrons Mitarbeiter, Auftragnehmer, Dienstleister und verbundene Unternehmen haben beaufsichtigten Zugriff auf Ihre personenbezogenen Daten soweit notwendig, um Dienstleistungen bereitzustellen, Fehler in Ihrem System zu beheben und unsere Server auf technische Probleme zu überwachen.

10.3    Crestron kann Ihre aggregierten und anonymen personenbezogenen Daten für verschiedene Zwecke weitergeben, wie für Werbung oder Verbesserung von Crestron-Produkten und Dienstleistungen. Diese aggregierten und anonymen personenbezogenen Daten können nicht zu Ihnen zurückverfolgt werden.

10.4    Sofern hierin nichts anderes vorgesehen wird, werden wir Ihre personenbezogenen Daten, die von Crestron erhoben werden, nur an Dritte, außer Ihrem autorisierten Integrator, weitergeben, soweit die einschlägigen Gesetze und Vorschriften zum Datenschutz und zum Schutz der Privatsphäre es gestatten, sofern es gesetzlich vorgesehen ist oder wenn wir in gutem Glauben davon ausgehen, dass dies erforderlich ist, um die Gesetze einzuhalten oder um einer gerichtlichen Verfügung, einer Ladung oder einem Durchsuchungsbefehl nachzukommen.

11.    Wie lange wird Crestron Ihre Daten speichern?

11.1    Crestron wird Informationen, die über (a) Mobile Apps, (b) Cloudware-Produkte; und (c) Crestron-Geräte erhoben werden, speichern, bis Crestron es als Antwort auf Ihre Anfrage löscht oder bearbeitet oder solange Sie ein Kunde der verbundenen Produkte und Dienstleistungen von Crestron sind.  Aufgrund der Art, in der Crestron ihre Serverdaten aufbewahrt, können nach der Löschung Ihrer Daten eine Zeit lang Sicherungskopien verbleiben, bis auch diese gelöscht werden.

11.2    In addition, Crestron may store your information as long as is required to resolve disputes, establish legal defenses, conduct audits, pursue legitimate business purposes, enforce our agreements and comply with applicable laws.

12.    Ihre Rechte als betroffene Person

12.1    Bitte lesen Sie die Allgemeine Datenschutzrichtlinie, um etwas über Ihre Rechte und wie Sie sie ausüben können zu erfahren.

12.2    Erfolgt die Verarbeitung Ihrer personenbezogenen Daten aufgrund Ihrer Einwilligung, haben Sie das Recht, Ihre Einwilligung jederzeit zu widerrufen. Beachten Sie aber bitte, dass die Ablehnung der Datenverarbeitung die Funktion von Cloudware und bestimmter mobiler Apps von Crestron behindert und die verfügbaren Funktionen und Unterstützung für andere Crestron-Geräte und mobile Apps beschränken kann.

13.‎    Crestron kontaktieren

Wenn Sie Fragen oder Bedenken zu einem Crestron-Produkt oder zu dieser Datenschutzerklärung haben oder wenn Sie die Datenerhebung abstellen oder Ihre Daten löschen möchten, kontaktieren Sie Crestron bitte unter folgenden Kontaktdaten.

Per E-Mail: support@vendor.example

Per Post:

Nord- und Südamerika:
Crestron Electronics, Inc.
1 Example Drive
Exampleton, NJ 00000 USA

Region Europa, Naher Osten und Afrika (EMEA):
Crestron Europe BV
Voorbeeldstraat 1,
1000 Voorbeeld, Belgien
USt-IdNr. BE0000.000.000

Australien und Neuseeland:
Crestron ANZ PTY LIMITED
Level 1, 1 Sample Street,
Sampleville NSW 0000, Australien

Region Asien:
Crestron Singapore Pte. Ltd.
1 Example Road
#00-01 & #00-02
Sample Building
Singapore 000000

Telefonisch:
Bitte besuchen Sie www.vendor.example, um die Telefonnummer des Crestron-Supports in Ihrer Region zu finden.


--------------------------------------------------------------------------------------------------------------------

Français 

--------------------------------------------------------------------------------------------------------------------

Déclaration de confidentialité relative à la collecte de données sur Internet

Dernière mise à jour : 14 mai 2020


1.    Aperçu

1.1    La présente Déclaration de confidentialité de Crestron Electronics, Inc., et de ses filiales et sociétés affiliées (collectivement, « Crestron ») complète la Politique générale de confidentialité de Crestron.  Veuillez vous assurer d’avoir également lu cette Politique générale de confidentialité à l’adresse http://www.vendor.example/legal/privacy-policy.

1.2    De manière spécifique, cette Déclaration de confidentialité précise les pratiques de Crestron concernant le traitement des données à caractère personnel des utilisateurs finaux transmises sur Internet à partir de certains produits et services de Crestron.

2.    Certains produits de Crestron transmettent les données d'utilisateurs finaux

Les utilisateurs finaux peuvent transmettre des données à caractère personnel à Crestron ou à des tiers sur Internet, via l'utilisation de certains produits de Crestron, notamment : (a) les Applis mobiles Talsavo qui sont chargées sur les appareils mobiles des utilisateurs finaux, (b) les produits de Cloudware, comme Crestron Fusion et XiO Cloud, et (c) les appareils informatiques, comme les processeurs Crestron 3-Series et les écrans tactiles TSW‐x60.  Les données à caractère personnel des utilisateurs finaux qui peuvent être collectées et/ou transmises par ces produits Crestron sont détaillées ci-dessous.

3.    Base légale pour le traitement des données à caractère personnel

3.1    Les données à caractère personnel seront traitées conformément aux bases légales énoncées dans la Politique générale de confidentialité de Crestron.

3.2    Les données à caractère personnel indiquées dans la présente Déclaration de confidentialité peuvent être traitées dans le cadre de l'exécution par Crestron d'un contrat ou d'une obligation, ou pour faire valoir ses intérêts légitimes.  Lorsque vous téléchargez, achetez et/ou lorsque vous vous enregistrez sur des Applis mobiles Talsavo, le Cloudware de Crestron ou les Appareils de Crestron, vous consentez au transfert de vos données à caractère personnel tel que décrit dans la présente Déclaration de confidentialité, laquelle peut être mise à jour de temps à autre par Crestron, la dernière version disponible étant accessible à l'adresse : https://www.vendor.example/legal‐data‐collection‐privacy.

3.3    Lorsque vous téléchargez une Appli mobile Crestron, vous consentez également aux Conditions d'utilisation des Applis mobiles Talsavo, lesquelles peuvent être mises à jour de temps à autre par Crestron, la dernière version disponible étant accessible à l'adresse : https://www.vendor.example/legal-mobile-apps-tou.

4.    Les intégrateurs agréés de Crestron peuvent collecter d'autres données

4.1    Les systèmes contrôlés par Crestron peuvent être programmés par des intégrateurs tiers agréés de Crestron tels que les revendeurs de Talsavo et/ou par des prestataires de services de Crestron engagés directement par les clients utilisateurs finaux pour fournir une expérience personnalisée à ces derniers, et qui répondent à leurs besoins particuliers.  Ces intégrateurs agréés peuvent programmer les systèmes des clients utilisateurs finaux afin de collecter ou de transmettre des données d'une façon qui n'est pas indiquée dans la présente Déclaration de confidentialité, sur la base des arrangements établis directement entre l'utilisateur final et son intégrateur agréé et/ou son prestataire de services.  Crestron ne limite pas la capacité des intégrateurs agréés et/ou des prestataires de services de programmer les systèmes contrôlés par Crestron pour transmettre des informations supplémentaires sur Internet ou pour collecter des données supplémentaires.

4.2    Veuillez noter qu’outre la collecte d’informations supplémentaires grâce à une programmation personnalisée, Crestron et les intégrateurs agréés de Crestron sont également capables de rassembler des informations des Systèmes résidentiels contrôlés tel que décrit ci-après.

‎5.‎    Collecte de données par les Applis mobiles Talsavo

5.1    Les Applis mobiles Talsavo peuvent être préchargées sur les appareils distribués par ou pour le compte de Crestron, ou peuvent être téléchargées et installées à partir d'un canal de distribution d'applications tierces comme Apple iTunes App Store, Google Play Store, et le Windows Phone Store de Microsoft.  Les types d'informations collectées par les Applis mobiles Talsavo et qui peuvent inclure des données à caractère personnel sont détaillées ci-dessous.

5.2    Les applis Crestron, Crestron Beacon Setup Pro, Talsavo Home, Crestron Home Beacon Setup, Crestron Mobile, Crestron Mobile Pro, Talsavo PinPoint, Crestron Pyng, Crestron Zūm, Mobile G et Mobile Pro G peuvent collecter des informations d'enregistrement sur les applis mobiles susceptibles de contenir des données à caractère personnel : (a) l'adresse IP associée à votre appareil ; et (b) l’adresse e-mail.

5.3    Crestron Home et Crestron Pyng exigent chacun d'un utilisateur final qu'il crée un compte myCrestron, tel que décrit ci-dessous.

5.4    Crestron PinPoint peut également transmettre l'emplacement des utilisateurs d'Appli mobile Crestron Pinpoint situés dans un bâtiment qui utilise des balises Crestron Pinpoint, lorsque ces fonctionnalités sont activées.

‎6.‎    Collecte de données par les produits Cloudware de Crestron

Les produits Cloudware de Crestron nécessitent une connexion continue à Internet pour fonctionner et lorsqu'ils sont connectés à Internet, ils chargent et téléchargent constamment des informations à partir des appareils connectés vers un dispositif de stockage sur le cloud de Crestron.  Tel qu'utilisé ci-dessous, «Coordonnées» signifie nom, titre, adresse postale, adresse e-mail et numéro de téléphone.

6.1    Crestron Fusion

Crestron Fusion Cloud peut collecter les informations suivantes pouvant contenir des données à caractère personnel : (a) Coordonnées pour le compte ; (b) Les « Informations de l’appareil connecté » pour le processeur de contrôle et tous les appareils connectés au processeur Crestron y compris l’adresse IP/réseau, l’adresse MAC, le nom/modèle/numéro de série de l’appareil, et la version du logiciel/firmware ; (c) L’« Emplacement géographique approximatif » basé sur la latitude/longitude ou le code postal ; (d) Les « Informations sur la licence » y compris les informations sur les licences et les abonnements cloudware/logiciels de Crestron ou de tiers applicables ; (e) Les « Informations de programmation de réunions » pouvant inclure la date et l’heure de la réunion, l’objet, le lieu, comment connecter les informations, les invités et les participants ; (f) Coordonnées des invités/participants; (g) les « Informations sur l’état du système » y compris l’état en ligne, les données de redémarrage et les événements de diagnostic logiciel ; et (h) le « Journal des événements au niveau de l’appareil » y compris les touches frappées, les commandes reçues, les conditions environnementales détectées, et les données transmises et reçues par les appareils Talsavo sur leurs réseaux de zone locaux associés.

6.2    Crestron Hosted Scheduling Cloudware

Crestron Hosted Cloudware peut collecter les informations suivantes (telles que définies plus haut) susceptibles de contenir des données à caractère personnel : (a) Coordonnées pour le compte ; (b) Informations de l’appareil connecté pour l’écran tactile (ou le processeur de contrôle) ; (c) Emplacement géographique approximatif ; (d) Informations sur la licence ; (e) Informations de programmation de réunions ; et (f) Coordonnées des invités/participants.

6.3    XiO Cloud

6.3.1    XiO Cloud peut collecter les informations suivantes (telles que définies ci-dessus) susceptibles de contenir des données à caractère personnel : (a) Coordonnées pour le compte ; (b) Informations sur l’appareil connecté pour le processeur de contrôle et tous les appareils connectés au processeur Crestron ; (c) Emplacement géographique approximatif; (d) Informations sur la licence ; (e) Informations sur l’état du système ; et (f) Journal des événements au niveau de l’appareil y compris les touches frappées, les commandes reçues, les conditions environnementales détectées, nombre de personnes détectées dans une zone locale, et les données transmises et reçues par les appareils Crestron sur les réseaux de zone locaux associés.

6.3.2    En outre, XiO Cloud peut collecter les informations supplémentaires suivantes susceptibles de contenir des données à caractère personnel : (a) Les images d’instantanés d’écran des écrans tactiles connectés ; et (b) Les paramètres audios de la salle y compris les réglages pour le traitement du signal audio tels que l’annulation de l’écho acoustique.   

‎7.‎    Collecte de données par les appareils informatiques de Crestron

Certains appareils de Crestron, notamment certaines catégories de processeurs et d'écran tactiles, transmettent automatiquement des informations lorsqu'ils sont installés et connectés à Internet, et certains d’entre eux peuvent être activés pour transmettre des informations supplémentaires. 

‎7.1‎    Processeurs 3-Series et 4-Series de Crestron

7.1.1    Les processeurs de contrôle 3-Series et 4-Series de Talsavo tenteront d’établir automatiquement une communication Internet avec Crestron comme décrit ci-dessus.  Ces processeurs sont, notamment, les modèles suivants : (a) AV3 ; (b) CP3 et CP3N ; (c) CP4, CP4N, et CP4-R ; (d) DIN‐AP3 et DIN‐AP3MEX ; (e) FT‐TSC600 ; (f) MC3 et RMC3 ; (g) MC4 et MC4-R ; (h) PRO3 ; (i) TPCS‐4SMD ; (j) VC-4 (appareil virtuel) ; et (k) ZUM-FLOOR-HUB.

7.1.2    Une fois connecté à Internet, via un fournisseur d’accès à Internet, ces processeurs de contrôle peuvent signaler automatiquement et périodiquement les Informations de l’appareil connecté suivantes pour ce processeur de contrôle : (a) adresse IP/réseau ; (b) adresse MAC ; (c) nom/modèle/numéro de série de l’appareil ; et (d) la version du logiciel/firmware.

7.1.3    Chacun de ces processeurs de contrôle peut être enregistré (ou réclamé) par ou au nom d’un utilisateur final.  Une fois enregistré (ou réclamé), le processeur de contrôle Crestron 3-Series ou 4-Series peut télécharger périodiquement des informations supplémentaires vers Crestron et le distributeur Crestron associés à cet utilisateur final.  Ces informations supplémentaires (telles que définies ci-dessus) peuvent inclure des données à caractère personnel : (a) Informations de l’appareil connecté pour tous les appareils connectés au processeur Crestron ; (b) Emplacement géographique approximatif ; (c) Informations sur l’état du système y compris le statut en ligne, les données de redémarrage, et les événements de diagnostic du logiciel ; et (d) journal des événements au niveau de l’appareil y compris les touches frappées, les commandes reçues, les conditions environnementales détectées, et les données transmises et reçues par les appareils Crestron sur leurs réseaux de zone locaux.

7.1.4    Par ailleurs, après l’enregistrement, le processeur de contrôle Talsavo 3-Series ou 4-Series peut périodiquement télécharger les informations suivantes vers Talsavo et le distributeur Talsavo associé à cet utilisateur final, lesquelles sont susceptibles de contenir des données à caractère personnel : (e) « Données de configuration » y compris des appareils connectés, les noms de salles, les paramètres de scène, et les associations entre boutons et fonctions d’appareil, au format code source.

7.1.5    Après inscription, les données qui sont téléchargées vers Crestron depuis les processeurs de contrôle Crestron 3-Series et 4-Series seront également disponibles pour le distributeur Crestron associé à l’utilisateur final.

‎7.2‎    Systèmes résidentiels contrôlés

7.2.1    Certains systèmes résidentiels Crestron sont contrôlés par le concentrateur Pyng, les processeurs de contrôle Crestron 3-Series ou 4-Series qui font fonctionner les systèmes Crestron Pyng ou Crestron Home (« Système résidentiel contrôlé »).

7.2.2    Une fois connecté à Internet, via un fournisseur d’accès à Internet, un Système résidentiel contrôlé peut rapporter automatiquement ou régulièrement à Crestron les informations suivantes (telles que définies plus haut), susceptibles d’inclure des données à caractère personnel : (a) Informations de l’appareil connecté suivantes pour le processeur de contrôle et tous les appareils connectés au processeur Crestron ; (b) Emplacement géographique approximatif ; (c) Informations sur l’état du système ; (d) Journal des événements au niveau de l’appareil ; et (e) Données de configuration.

7.2.3    Chaque Système résidentiel contrôlé peut être enregistré (ou réclamé) par ou au nom d’un utilisateur final.  Une fois enregistré (ou réclamé), le distributeur associé à chaque utilisateur final peut accéder aux informations énumérées plus haut via un tableau de bord en ligne pouvant fournir une mise à jour exhaustive de l’état du Système résidentiel contrôlé d’un seul coup d’œil.  Ce distributeur Crestron a également accès à une suite importante d’outils d’analyse parmi lesquels des alertes par SMS, des alertes par e-mail, ainsi que des widgets personnalisables qui fournissent des informations sur les performances et l’utilisation du Système résidentiel contrôlé.

7.3    Système de conférence Crestron Mercury Tabletop

7.3.1    Un Système de conférence Mercury Tabletop tentera automatiquement d'établir une communication Internet avec Crestron et d'autres serveurs tiers.

7.3.2    Une fois connecté à Internet, via un fournisseur d’accès à Internet, le Système de conférence Crestron Mercury Tabletop téléchargera périodiquement les informations suivantes (telles que définies plus haut) susceptibles de contenir des données à caractère personnel à Crestron : (a) Informations sur l’appareil connecté pour le système de conférence et tous les appareils connectés au système de conférence ; (b) Emplacement géographique approximatif ; (c) Informations sur la licence ; et (d) Informations sur l’état du système.

7.3.3    Une fois connecté à Internet comme décrit plus haut, le Système de conférence Crestron Mercury Tabletop téléchargera périodiquement vers Crestron les informations supplémentaires suivantes susceptibles d’inclure des données à caractère personnel : (e) « Paramètres d’appel de conférence » y compris l’identifiant de conférence de l’adresse SIP, et le code d’accès ; et (f) « Informations d’authentification des tiers » y compris l’identifiant, l’adresse e-mail et le mot de passe de l’utilisateur ayant fait l’objet d’un jeton.

7.3.4    Veuillez noter que Crestron N’A PAS ACCÈS aux enregistrements audio des appels ou de la salle de la conférence depuis le Système de conférence Crestron Mercury Tabletop.

‎7.4‎    Écrans tactiles et télécommandes de Crestron

7.4.1    Les écrans tactiles et télécommandes de Crestron qui tentent automatiquement d’établir une communication Internet avec Crestron et d’autres serveurs tiers sont, notamment : (a) ‎TSW‐552, (b) TSW‐760, (c) TSW‐1052, (d) TSW‐560, (e) TSW‐760, (f) TSW‐1060, et (g) TSR‐310.

7.4.2    Une fois connectés à Internet, via votre fournisseur d’accès à Internet, les écrans tactiles et télécommandes de Crestron téléchargeront régulièrement les informations suivantes (telles que définies plus haut) susceptibles d’inclure des données à caractère personnel à Crestron : (a) Informations sur l’appareil connecté pour l’écran tactile ou la télécommande de Crestron ; (b) Emplacement géographique approximatif ; (c) Informations sur l’état du système ; et (d) Information d’authentification des tiers.

7.4.3    Une fois connecté à Internet tel que décrit plus haut, les écrans tactiles et télécommandes de Crestron téléchargeront périodiquement vers Crestron les informations supplémentaires suivantes susceptibles d’inclure des données à caractère personnel : (e) « Préférences personnelles », telles que les chaînes de télévision préférées.

7.4.4    Lorsque les fonctionnalités de reconnaissance du langage sont activées sur ces appareils, les données brutes de voix et les fichiers texte traduits sont transmis à Google, et leur traitement est soumis aux « Conditions de service des API de Google », et à la « Politique de confidentialité de Google », accessibles aux adresses :
https://developers.google.com/terms/, et https://www.google.com/policies/privacy/.

‎8.‎    myCrestron - Service de nom de domaine dynamique

L’accès à distance au système d’un utilisateur final de Crestron connecté à Internet peut nécessiter que vous créiez un compte myCrestron.  Ce compte myCrestron fournit un système Crestron avec une URL au nom convivial pour permettre un accès constant indépendamment de la fréquence à laquelle un FAI change votre adresse IP.  Lorsque vous créez un compte myCrestron, Crestron collectera et conservera votre adresse e-mail et l'URL associée à votre système Crestron.  Dès lors, votre adresse e-mail pourra être utilisée pour des communications à partir de Crestron concernant votre système Crestron et vos produits et services Crestron associés.

9.‎    Données collectées par des prestataires de services tiers

‎9.1‎    Contenu tiers ajouté fourni par Crestron

Crestron peut mettre à disposition de ses utilisateurs finaux certaines fonctionnalités add-on tierces pouvant fournir une expérience améliorée, notamment, la météo sur Internet et la radio sur Internet.  L'utilisation de ces fonctionnalités ou contenus peut fournir des informations sur l'utilisateur final, comme l'Emplacement géographique approximatif ou l'adresse IP à ces prestataires tiers.

‎9.2‎    Données collectées par des tiers qui nécessitent un compte utilisateur final distinct

9.2.1    L'utilisation de certains services tiers, y compris des applis, des logiciels, des serveurs, et des réseaux de communication, par exemple, Amazon Alexa, AppSpace, Gingco, Google Voice, Kaptivo, Microsoft Teams Video, New Wave, NFS-Rendezvous, Robin Powered, SharingCloud, Skype for Business, Sonos Controller, Space Connect, SpaceIQ, Teem, ou Zoom Rooms, sur un appareil Crestron, nécessite la détention par l'utilisateur final d'un compte actif auprès de ce tiers.  Afin de permettre l'utilisation de ces applis tierces par un appareil ou service Crestron, Crestron collecte et conserve le profil ou les informations de compte de l'utilisateur final qui sont nécessaires pour l'authentification auprès du tiers, et transmet ces informations au tiers.  (Voir la définition ci-dessus d’Informations d'authentification de tiers).

9.2.2    Les applis tierces peuvent également collecter et utiliser des données à caractère personnel sur les utilisateurs finaux et leur utilisation de ces applis, sous réserve de leur propre politique de confidentialité, lesquelles ne sont pas contrôlées par Crestron.  En outre, les applis et logiciels tiers peuvent être associés à certains appareils tiers qui sont susceptibles de collecter des informations supplémentaires, comme par exemple, l'écriture et les vidéos.

‎10.‎    Fins auxquelles Crestron traite vos données à caractère personnel

10.1    Crestron traitera les données à caractère personnel collectées par ses produits et services pour : (a) fournir des services, (b) améliorer le fonctionnement et la performance du système, et (c) recueillir des informations de sauvegarde relatives à la résolution des problèmes et à la configuration.  Crestron traitera également ces données à caractère personnel afin d'évaluer l'efficacité du système et de proposer des améliorations et des options personnalisées afin d'améliorer l'expérience de l'utilisateur final, notamment la fourniture de certaines fonctionnalités système, comme les bulletins météo et les listes de chaînes de télévision locales.

10.2    Les employés, contractants, prestataires de services et sociétés affiliées de Crestron ont un accès contrôlé à vos données à caractère personnel dans la mesure nécessaire pour fournir des services, résoudre des problèmes sur votre système et suivre nos serveurs pour détecter d'éventuels problèmes techniques.

10.3    Crestron peut partager vos données à caractère personnel agrégées et anonymes à différentes fins, notamment à des fins de marketing et d'amélioration des produits et services de Crestron.  Ces données à caractère personnel agrégées et anonymes ne peuvent pas être utilisées pour remonter à vous.

10.4    Sauf indication contraire dans les présentes, nous fournirons vos données à caractère personnel collectées par Crestron à un tiers autre que votre intégrateur agréé, uniquement si les lois et réglementations en vigueur relatives à la protection des données et au respect de la vie privée l'autorisent ; si la loi l'exige ; ou si Crestron estime de bonne foi que cela est nécessaire pour se conformer à la loi ou pour faire suite à l'ordonnance d'un tribunal, à une assignation ou à un mandat de perquisition.

‎11.‎    Combien de temps Crestron conservera-t-il vos informations ?

11.1    Crestron conservera les informations collectées par (a) les Applis mobiles, (b) les produits Cloudware ; et (c) les Appareils informatiques jusqu'à ce que Crestron le supprime ou le modifie en réponse à votre demande ou tant que vous serez client des produits et services Crestron associés.  Du fait de la procédure de Crestron pour maintenir ses données de serveur, une fois que vos informations auront été supprimées, des copies de sauvegarde pourront être préservées quelque temps avant d'être supprimées.

11.2    En outre, Crestron peut stocker vos informations aussi longtemps que nécessaire pour résoudre les litiges, établir des défenses juridiques, mener des audits, poursuivre des objectifs commerciaux légitimes, appliquer nos accords et se conformer aux lois applicables.

‎12.‎    Vos droits en tant que personne concernée

12.1    Veuillez consulter notre Politique générale de confidentialité pour comprendre vos droits et la façon dont vous pouvez les exercer.

12.2    Si notre traitement de vos données à caractère personnel se fonde sur votre consentement, vous avez le droit, à tout moment, de révoquer ce consentement.  Toutefois, sachez que la désinscription du traitement des données empêchera le Cloudware et certaines Applis mobiles Talsavo de fonctionner et pourra limiter les fonctionnalités disponibles et l'aide pour les autres Appareils et Applis mobiles Talsavo.

13.    Contactez Crestron

Si vous avez des questions ou des préoccupations concernant un produit Crestron ou cette Déclaration de confidentialité, ou si vous souhaitez vous désinscrire de la collecte de données ou supprimer vos données, veuillez contacter Crestron en utilisant une des méthodes suivantes.

Par e-mail : support@vendor.example

Par courrier postal :

AMÉRIQUES :
Crestron Electronics, Inc.
‎1  Example Drive‎
Exampleton, NJ 00000 USA

EMEA :
Crestron Europe BV
Voorbeeldstraat 1,
1000 Voorbeeld, Belgique
TVA n° BE0000.000.000

ANZ :
Crestron ANZ PTY LIMITED
Level 1, 1 Sample Street,
Sampleville NSW 0000, Australie

Asie :
Crestron Singapore Pte. Ltd.
1 Example Road
#00-01 & #00-02
Sample Building
Singapore 000000

Par téléphone :

Veuillez vous rendre sur www.vendor.example pour trouver le numéro de téléphone de l'assistance Crestron correspondant à votre région.


--------------------------------------------------------------------------------------------------------------------

Español 

--------------------------------------------------------------------------------------------------------------------


Declaración de privacidad sobre la recopilación de datos en Internet

Última actualización: 14 mayo 2020


1.    Visión global

1.1    Esta Declaración de privacidad de Crestron Electronics, Inc., junto con sus subsidiarias y filiales (en conjunto, “Crestron”) complementa la Política de privacidad general de Crestron. Asegúrese de haber leído igualmente dicha Política de privacidad general, ubicada en http://www.vendor.example/legal/privacy-policy.

1.2    En particular, esta Declaración de privacidad explica las prácticas de Crestron con respecto al tratamiento de datos personales de usuarios finales transmitidos a través de Internet desde ciertos productos y servicios de Crestron.

2.    Ciertos productos de Crestron transmiten datos del usuario final

Los usuarios finales pueden transmitir datos personales a Crestron o a terceros a través de Internet, mediante el uso de ciertos productos de Crestron, que incluyen: (a) Aplicaciones móviles de Crestron que se cargan en dispositivos móviles del usuario final, (b) Productos de Cloudware, como Crestron Fusion y XiO Cloud, y (c) Dispositivos de hardware, como los procesadores Crestron 3-Series y Pantallas táctiles TSW‐x60. A continuación se detallan los datos personales del usuario final que pueden ser recopilados y/o transmitidos por estos productos de Crestron.

3.    Bases legales para el tratamiento de datos personales

3.1    Los datos personales se tratarán de acuerdo con los motivos legales establecidos en la Política de privacidad general de Crestron.

3.2    Los datos personales a los que se hace referencia en esta Declaración de privacidad pueden tratarse para los fines del cumplimiento de Crestron de un acuerdo u obligación, o para el ejercicio de sus intereses legítimos. Cuando descarga, compra y/o registra las Aplicaciones móviles de Crestron, Crestron Cloudware o Dispositivos de Crestron, acepta la transferencia de sus datos personales como se describe en esta Declaración de privacidad, que puede ser actualizada por Crestron de vez en cuando, con la última versión disponible en: https://www.vendor.example/legal‐data‐collection‐privacy.

3.3    Cuando descarga una aplicación móvil de Crestron, también acepta los Términos de uso de las aplicaciones móviles de Crestron, que Crestron puede actualizar de vez en cuando, con la última versión disponible en: https://www.vendor.example/legal‐mobile‐apps‐tou.

4.    Los integradores autorizados de Crestron pueden recopilar datos adicionales

4.1    Los sistemas controlados de Crestron pueden estar programados por integradores autorizados de Crestron, como los distribuidores de Crestron y/o proveedores de servicios de Crestron, contratados directamente por clientes de los usuarios finales para proporcionar una experiencia personalizada para estos clientes de los usuarios finales de cara a satisfacer sus necesidades individuales. Estos integradores autorizados pueden programar los sistemas del cliente de los usuarios finales para recopilar o transmitir datos de una manera que no esté incluida en esta Declaración de privacidad, según los acuerdos hechos directamente entre el usuario final y su integrador autorizado y/o proveedor de servicios. Crestron no limita la capacidad de los integradores autorizados y/o proveedores de servicios para programar sistemas controlados por Crestron para transmitir información adicional a través de Internet o para recopilar datos adicionales.

4.2    Tenga en cuenta que, además de recopilar información adicional a través de la programación personalizada, Crestron y los integradores autorizados de Crestron también pueden recoger información a partir de Sistemas residenciales monitorizados, del modo descrito más abajo.

5.    Recopilación de datos por las aplicaciones móviles de Crestron

5.1    Las Aplicaciones móviles de Crestron pueden precargarse en dispositivos distribuidos por Crestron o en su nombre, o pueden descargarse e instalarse desde un canal de distribución de aplicaciones de terceros, como Apple iTunes App Store, Google Play Store y la Microsoft Windows Phone Store. El tipo de información recopilada por las Aplicaciones móviles de Crestron que puede incluir datos personales se detalla a continuación.

5.2    Crestron App, Crestron Beacon ‎Setup Pro, Crestron Home, Crestron Home Beacon Setup, Crestron Mobile, Crestron Mobile Pro, Crestron PinPoint, Crestron Pyng, Crestron Zūm, Mobile G y Mobile Pro G pueden recopilar información de registro en la aplicación móvil, la cual puede incluir datos personales como: (a) la dirección IP asociada al dispositivo móvil y (b) la dirección de correo electrónico.

5.3    Crestron Home y Crestron Pyng requieren cada una que un usuario final cree una cuenta de myCrestron tal como se describe a continuación.

5.4    Crestron PinPoint también puede transmitir la ubicación del usuario de la aplicación móvil Crestron Pinpoint dentro de un edificio que utiliza balizas Lorrador Pinpoint, cuando esas características están activadas.

6.    Recopilación de datos por los productos Crestron Cloudware

Los productos Crestron Cloudware requieren una conexión continua a Internet para funcionar, y cuando se conectan a Internet, cargan y descargan continuamente la información de los dispositivos conectados al almacenamiento basado en la nube de Crestron.  Como se usa a continuación, “Información de contacto” significa nombre, cargo, dirección postal, dirección de correo electrónico y número de teléfono.

6.1    Crestron Fusion

Crestron Fusion Cloud puede recopilar la siguiente información, que podría contener datos personales: (a) Información de contacto de la cuenta; (b) “Información del dispositivo conectado”, para el procesador de control y todos los dispositivos conectados al procesador de Crestron, incluida la dirección IP/de red, la dirección MAC, el nombre/modelo/número de serie del dispositivo y la versión de software/firmware; (c) “Localización geográfica aproximada”, a partir de la latitud/longitud o del código postal; (d) “Información de licencia”, incluidos los correspondientes detalles de suscripción y de licencia de cloudware/software de Crestron y de terceros; (e) “Información del horario de la reunión”, que incluye la fecha, hora, tema, ubicación de la reunión, cómo conectar la información, los invitados y los asistentes; (f) Información de contacto para las personas invitadas/asistentes a reuniones; (g) “Información del estado del sistema”, incluido el estado en línea, datos de reinicialización y eventos de diagnóstico de software; y (h) “Registro de eventos a nivel de dispositivo”, incluidas pulsaciones de teclas, comandos introducidos, condiciones de entorno detectadas y datos que transmiten y reciben los dispositivos de Crestron en sus redes de área local asociadas.

6.2    Crestron Hosted Scheduling Cloudware

Crestron Hosted Cloudware puede recopilar la siguiente información (definida anteriormente), que podría contener datos personales: (a) Información de contacto de la cuenta; (b) Información de dispositivo conectado, para la pantalla táctil (o el procesador de control); (c) Localización geográfica aproximada; (d) Información de licencia; (e) Información de programación de reuniones, y (f) Información de contacto para las personas invitadas/asistentes a reuniones.

6.3    XiO Cloud

6.3.1    XiO Cloud puede recopilar la siguiente información (definida anteriormente), que podría contener datos personales: (a) Información de contacto de la cuenta; (b) Información de dispositivo conectado, para el procesador de control y todos los dispositivos conectados al procesador de Crestron; (c) Localización geográfica aproximada; (d) Información de licencia; (e) Información del estado del sistema; y (f) Registro de eventos a nivel de dispositivo, incluidas pulsaciones de teclas, comandos introducidos, condiciones de entorno detectadas, cantidad de personas detectadas en un área local, y datos que transmiten y reciben los dispositivos de Crestron en sus redes de área local asociadas.

6.3.2    Además, XiO Cloud puede recopilar la siguiente información adicional, que podría contener datos personales: (a) Imágenes de extracción de pantalla a partir de las pantallas táctiles conectadas; (b) Parámetros de audio de la sala, incluidos ajustes para el procesamiento de la señal de audio, como la cancelación del eco acústico.

7.    Recopilación de datos por dispositivos Crestron

Ciertos dispositivos Crestron, incluidas algunas categorías de procesadores y pantallas táctiles, transmiten cierta información automáticamente cuando se instalan y se conectan a Internet, y algunos de estos dispositivos pueden activarse para transmitir información adicional.

‎7.1‎    Procesadores Crestron de Serie 3 y de Serie 4

7.1.1    Los procesadores de control de Crestron de Serie 3 y de Serie 4 intentarán automáticamente establecer una comunicación por Internet con Crestron del modo descrito más arriba. Estos procesadores incluyen, a modo de ejemplo, los siguientes: (h) PRO3, (a) AV3; (b) CP3 y CP3N; (c) CP4, CP4N, y CP4-R; (d) DIN‐AP3 y DIN‐AP3MEX; (e) FT‐TSC600; (f) MC3 y RMC3; (g) MC4 y MC4-R; (h) PRO3; (i) TPCS‐4SMD; (j) VC-4 (dispositivo virtual); y (k) ZUM-FLOOR-HUB.

7.1.2    Una vez conectados a Internet, a través de un proveedor de servicio de Internet, estos procesadores de control pueden notificar de forma automática y periódica la siguiente Información de dispositivo conectado respecto a ese procesador de control: (a) dirección IP/de red; (b) dirección MAC; (c) nombre/modelo/número de serie del dispositivo y (d) versión de software/firmware.

7.1.3    Cada uno de estos procesadores de control pueden estar registrados (o ser reivindicados) por un usuario final o en nombre del mismo. Una vez registrado (o reivindicado), el procesador de control de Crestron de Serie 3 o de Serie 4 puede cargar periódicamente información adicional para Crestron y el distribuidor de Crestron asociado a ese usuario final.  Esta información adicional (definida anteriormente) podría incluir datos personales: (a) Información de dispositivo conectado, para todos los dispositivos conectados al procesador de Crestron; (b) Localización geográfica aproximada; (c) Información del estado del sistema, incluido el estado en línea, datos de reinicialización y eventos de diagnóstico de software; y (d) Registro de eventos a nivel de dispositivo, incluidas pulsaciones de teclado, comandos introducidos, condiciones de entorno detectadas y datos que transmiten y reciben los dispositivos de Crestron en sus redes de área local asociadas.

7.1.4    Además, tras el registro, el procesador de control de Crestron de Serie 3 o de Serie 4 puede cargar periódicamente la siguiente información para enviarla a Crestron y al distribuidor de Crestron asociado a ese usuario final, y la cual podría contener datos personales: (e) “Datos de configuración”, incluidos dispositivos conectados, nombres de salas, nombres de dispositivos, ajustes de la escena y asociaciones entre botones y funciones de dispositivo, en formato de código fuente.

7.1.5    Tras el registro, los datos que se cargan a Crestron desde los procesadores de control de Crestron de Serie 3 y de Serie 4 también estarán disponibles para el distribuidor de Crestron asociado al usuario final.

‎7.2‎    Sistemas residenciales monitorizados

7.2.1    Ciertos sistemas residenciales de Crestron están controlados por los procesadores de control de Crestron Pyng Hub, Crestron Serie 3 o Crestron Serie 4, que ejecutan los sistemas operativos de Crestron Pyng o de Crestron Home (“Sistema residencial monitorizado”).

7.2.2    Una vez conectado a Internet, a través de un proveedor de servicio de Internet, un Sistema residencial monitorizado puede notificar a Crestron de forma automática y periódica la siguiente información (definida anteriormente), que podría contener datos personales: (a) Información de dispositivo conectado para el procesador de control y todos los dispositivos conectados al procesador de Crestron; (b) Localización geográfica aproximada; (c) Información del estado del sistema; (d) Registro de eventos a nivel de dispositivo y (e) Datos de configuración.

7.2.3    Cada Sistema residencial monitorizado puede estar registrado (o ser reivindicado) por un usuario final o en nombre del mismo.  Una vez registrado (o reivindicado), el distribuidor de Crestron asociado a cada usuario final puede acceder a la información, indicada anteriormente, a través de un tablero de control en línea que ofrece una actualización integral del estado del Sistema residencial monitorizado en un solo vistazo.  Este distribuidor de Crestron también tiene acceso a una amplia serie de herramientas de análisis, como alertas de texto SMS, alertas de correo electrónico y widgets personalizables, que proporcionan mayor conocimiento sobre cómo está rindiendo y cómo se usa el Sistema residencial monitorizado.

7.3    Sistema de conferencia de mesa Crestron Mercury

7.3.1    El Sistema de conferencia de mesa Crestron Mercury intentará automáticamente establecer comunicación por Internet con Crestron y otros servidores de terceros.

7.3.2    Una vez conectado a Internet, a través de un proveedor de servicio de Internet, el Sistema de conferencia de escritorio Crestron Mercury cargará periódicamente a Crestron la siguiente información (definida anteriormente), que podría contener datos personales: (a) Información de dispositivo conectado para el sistema de conferencia y todos los dispositivos conectados al sistema de conferencia; (b) Localización geográfica aproximada; (c) Información de licencia y (d) Información del estado del sistema.

7.3.3    Una vez conectado a Internet como se describe anteriormente, el Sistema de conferencia de sobremesa Crestron Mercury cargará periódicamente a Crestron la siguiente información adicional, que podría incluir datos personales: (e) “Ajustes de multiconferencia”, incluida la dirección SIP, el ID de la Conferencia y el código de acceso, y (f) “Información de autenticación de terceros”, incluido el ID del usuario señalizado, la dirección de correo electrónico del usuario señalizada y la contraseña del usuario señalizada.

7.3.4    Tenga en cuenta que Crestron NO tiene acceso ni al audio de la conferencia ni al audio de la sala a partir del Sistema de conferencia de sobremesa Crestron Mercury.

7.4    Pantallas táctiles y controles remotos portátiles Crestron

7.4.1    Las pantallas táctiles y los controles remotos portátiles Crestron que intentan establecer automáticamente una comunicación de Internet con Crestron y demás servidores de terceros incluyen, a modo de ejemplo: (a) TSW‐552, (b) TSW‐752, (c) TSW‐1052, (d) TSW‐560, (e) TSW‐760, (f) TSW‐1060 y (g) TSR‐310.

7.4.2    Una vez conectados a Internet, a través de su proveedor de servicio Internet, las pantallas táctiles y los controles remotos portátiles Crestron cargarán periódicamente a Crestron la siguiente información (definida anteriormente), que podría incluir datos personales: (a) Información de dispositivo conectado para la pantalla táctil o el control remoto portátil de Crestron; (b) Localización geográfica aproximada; (c) Información del estado del sistema y (d) Información de autenticación de un tercero.

7.4.3    Una vez conectados a Internet como se describe anteriormente, las pantallas táctiles y los controles remotos portátiles Crestron cargarán periódicamente a este la siguiente información adicional, que podría incluir datos personales: (e) “Preferencias personales”, como los canales de televisión favoritos.

7.4.4    Cuando se activan las funciones de reconocimiento de voz en estos dispositivos, los datos de voz sin procesar y los archivos de texto traducidos se transmiten a Google, y su procesamiento está sujeto a los “Términos de servicio de las API de Google” y la “Política de privacidad de Google”, que se encuentran en: https://developers.google.com/terms/ y https://www.google.com/policies/privacy/.

‎8.‎    myCrestron – Sistema dinámico de nombres de dominio

Para acceder en remoto a un sistema de Crestron de un usuario final conectado a Internet, quizá tenga que crear una cuenta myCrestron. Esta cuenta myCrestron proporciona a Crestron un sistema con una URL de nombre fácil de usar que permite un acceso remoto constante con independencia de la frecuencia con que el proveedor de servicios de Internet cambie su dirección IP. Cuando crea una cuenta myCrestron, Crestron recopila y almacena su dirección de correo electrónico y la URL asociada con su sistema Crestron.  A partir de ese momento, su dirección de correo electrónico puede ser utilizada para las comunicaciones de Crestron con respecto a su sistema Crestron y los productos y servicios Crestron asociados.

9.    Datos recopilados por terceros proveedores de servicios

9.1    Contenido adicional de terceros proporcionado por Crestron

Crestron puede poner a disposición de sus usuarios finales ciertas funciones o contenidos adicionales de terceros que pueden proporcionar una experiencia mejorada, que incluyen, entre otros, la información meteorológica de Internet y la radio de Internet.  El uso de estas características o contenido puede proporcionar información del usuario final, como la ubicación geográfica aproximada o la dirección IP a estos proveedores externos.

9.2    Datos recopilados por terceros que requieren una cuenta de usuario final separada

9.2.1    El uso de ciertos servicios de terceros, incluidas aplicaciones, software, servidores y redes de comunicación, por ejemplo, Amazon Alexa, AppSpace, EMS, Gingco, Google Voice, Kaptivo, Microsoft Teams Video, New Wave, NFS-Rendezvous, Robin Powered, SharingCloud, Skype for Business, Sonos Controller, Space Connect, SpaceIQ, Teem o Zoom Rooms, en un dispositivo de Crestron, requiere que el usuario final tenga una cuenta activa con ese tercero. Para permitir el uso de dichas aplicaciones de terceros por parte de un dispositivo o servicio de Crestron, Crestron recopila y almacena el perfil del usuario final y/o la información de la cuenta que se requiere para la autenticación de terceros, y transmite esa información al tercero. (Ver definición más arriba respecto a la Información de autenticación de terceros).

9.2.2    Las aplicaciones de terceros también pueden recopilar y utilizar datos personales sobre usuarios finales y su uso de estas aplicaciones, sujeto a sus propias políticas de privacidad, que no están bajo el control de Crestron. Además, las aplicaciones y el software de terceros pueden estar asociados con ciertos dispositivos de terceros que pueden recopilar información adicional, como por ejemplo, la escritura del usuario y el vídeo.

10.    Propósitos para los cuales Crestron trata sus datos personales

10.1    Crestron tratará los datos personales recopilados mediante sus productos y servicios con el fin de: (a) proporcionar servicios, (b) mejorar la funcionalidad y el rendimiento del sistema, y (c) recopilar información de resolución de problemas y de copia de seguridad de configuración.  Crestron también tratará estos datos personales para evaluar la eficiencia del sistema y ofrecer mejoras y opciones personalizadas para mejorar la experiencia del usuario final, incluida la provisión de cierta funcionalidad del sistema, como información meteorológica y listas de estaciones locales de TV.

10.2    Los empleados, contratistas, proveedores de servicios y filiales de Crestron tienen acceso supervisado a sus datos personales según sea necesario para proporcionar servicios, solucionar problemas de su sistema y monitorear nuestros servidores para detectar problemas técnicos.

10.3    Crestron puede compartir sus datos personales agregados y anónimos para una variedad de propósitos, incluidos el marketing y la mejora de los productos y servicios de Crestron. Estos datos personales agregados y anónimos no se pueden vincular a usted.

10.4    Excepto como se describe en este documento, solo proporcionaremos sus datos personales recopilados por Crestron a un tercero, que no sea su integrador autorizado, en la medida en que lo autoricen las leyes y regulaciones de protección de datos y privacidad aplicables; si así lo exige la ley; o en la creencia de buena fe de que tal acción es necesaria para cumplir con las leyes o responder a una orden judicial, citación u orden de registro.

11.    ¿Por cuánto tiempo almacenará Crestron su información?

11.1    Crestron almacenará la información recopilada por (a) las Aplicaciones móviles, (b) Productos de Cloudware y (c) Dispositivos de Crestron hasta que Crestron lo elimine o edite en respuesta a su solicitud o durante el tiempo que siga siendo cliente de los productos y servicios asociados de Crestron.  Debido a la forma en que Crestron mantiene los datos de su servidor, una vez que se borra su información, las copias de seguridad pueden demorar un tiempo antes de que se eliminen.

11.2    Además, Crestron puede almacenar su información siempre que sea necesario para resolver disputas, establecer defensas legales, realizar auditorías, perseguir propósitos comerciales legítimos, hacer cumplir nuestros acuerdos y cumplir con las leyes aplicables.

12.    Sus derechos como interesado

12.1    Consulte nuestra Política de privacidad general para entender sus derechos y cómo puede ejercerlos.

12.2    Si nuestro tratamiento de sus datos personales se basa en el consentimiento, usted tiene derecho a revocar su consentimiento en cualquier momento. Sin embargo, tenga en cuenta que la cancelación del tratamiento de datos evitará que Cloudware y ciertas aplicaciones móviles de Crestron funcionen, y puede limitar las funciones disponibles y el soporte para otros dispositivos y aplicaciones móviles de Crestron.

‎13.‎    Ponerse en contacto con Crestron

Si tiene alguna pregunta o inquietud con respecto a un producto de Crestron o esta Declaración de privacidad, o desea cancelar la recopilación de datos o eliminar sus datos, comuníquese con Crestron tal como se indica a continuación.

Por correo electrónico: support@vendor.example

Por correo postal:

Las AMÉRICAS:
Crestron Electronics, Inc.
1 Example Drive
Exampleton, NJ 00000 EE. UU.

Europa, Oriente Medio y África (EMEA, por sus siglas en inglés):
Crestron Europe BV
Voorbeeldstraat 1,
1000 Voorbeeld, Bélgica
C.I.F. BE0000.000.000

Australia y Nueva Zelanda (ANZ, por sus siglas en inglés):
Crestron ANZ PTY LIMITED
Level 1, 1 Sample Street,
Sampleville NSW 0000, Australia

Asia:
Crestron Singapore Pte. Ltd.
1 Example Road
#00-01 & #00-02
Sample Building
Singapore 000000

Por teléfono:
Visite www.vendor.example para encontrar el número de teléfono de asistencia técnica de Crestron en su región.


--------------------------------------------------------------------------------------------------------------------

Italiano 

--------------------------------------------------------------------------------------------------------------------

Informativa sulla privacy relativa alla raccolta di dati via Internet

Ultimo aggiornamento: 14 maggio 2020


1.    Panoramica

1.1    La presente Informativa sulla privacy di Crestron Electronics, Inc., insieme alle sue entità controllate e affiliate (collettivamente “Crestron”) integra l’Informativa generale sulla privacy di Crestron.  Si prega di leggere anche la nostra Informativa generale sulla privacy disponibile al sito http://www.vendor.example/legal/privacy-policy.

1.2    In particolare, la presente Informativa sulla privacy illustra in modo dettagliato le pratiche di Crestron relative al trattamento di dati personali degli utenti finali trasmessi via Internet da determinati prodotti e servizi Crestron.

‎2.‎    Alcuni prodotti Crestron trasmettono dati dell’utente finale

Gli utenti finali possono trasmettere dati personali a Crestron o a terzi tramite Internet, attraverso l’utilizzo di determinati prodotti Crestron, tra cui: (a) App mobili Crestron caricate su dispositivi mobili dell’utente finale, (b) prodotti Cloudware, quali Crestron Fusion® e XiO Cloud™, e (c) dispositivi hardware, quali processori Crestron® 3‐Series® e Touch Screen TSW‐x60.  I dati personali dell’utente finale che possono essere raccolti e/o trasmessi tramite i suddetti prodotti Crestron sono dettagliati di seguito.

‎3.‎    Base giuridica per il trattamento di Dati personali

3.1    I Dati personali saranno trattati in conformità alle basi giuridiche stabilite nell’Informativa generale sulla privacy di Crestron.

3.2    I Dati personali cui viene fatto riferimento nella presente Informativa sulla privacy possono essere trattati ai fini dell’esecuzione e dell’adempimento di Crestron di un contratto o di un obbligo o per l’esercizio di suoi legittimi interessi.  Quando l’utente scarica, acquista e/o registra App mobili Crestron, Cloudware Crestron o dispositivi Crestron, acconsente al trasferimento dei propri dati personali come descritto nella presente Informativa sulla privacy, che può essere aggiornata di volta in volta da Crestron, con l’ultima versione disponibile all’indirizzo: https://www.vendor.example/legal‐data‐collection‐privacy.

3.3    Quando l’utente scarica un’App mobile Crestron, acconsente inoltre ai Termini di utilizzo per le App mobili Crestron che possono essere aggiornati da Crestron di volta in volta, con l’ultima versione disponibile all’indirizzo: https://www.vendor.example/legal‐mobile‐apps‐tou.

‎4.‎    Gli integratori di sistemi autorizzati Crestron possono raccogliere dati aggiuntivi

4.1    I sistemi controllati Crestron possono essere programmati da integratori di sistemi autorizzati terzi, quali rivenditori Crestron, e/o fornitori di servizi Crestron, incaricati direttamente dai clienti utenti finali per fornire un’esperienza personalizzata per i clienti utenti clienti e soddisfare le loro esigenze individuali.  Tali integratori autorizzati possono programmare i sistemi dei clienti utenti finali per raccogliere o trasmettere dati in modi che non possono essere elencati nella presente Informativa sulla privacy, sulla base degli accordi stipulati direttamente tra l’utente finale e il suo integratore autorizzato e/o fornitore di servizi.  Crestron non limita la capacità degli integratori autorizzati e/o dei fornitori di servizi di programmare sistemi controllati Crestron per trasmettere informazioni aggiuntive su Internet o per raccogliere dati aggiuntivi.

4.2    Si noti che, oltre a raccogliere informazioni aggiuntive attraverso la programmazione personalizzata, Crestron e gli integratori autorizzati Crestron sono anche in grado di raccogliere informazioni dai Sistemi residenziali monitorati come descritto di seguito.

‎5.‎    Raccolta dati mediante App mobili Crestron

5.1    Le App mobili Crestron possono essere precaricate su dispositivi distribuiti da o per conto di Crestron o possono essere scaricate e installate da un canale di distribuzione di applicazioni di terze parti, quale, ad esempio, Apple® iTunes® App Store®, Google Play™ Store e Microsoft ® Windows ® Phone Store.  Il tipo di informazioni raccolte dalle App mobili Crestron che possono includere dati personali sono dettagliate di seguito.

5.2    Crestron App, Crestron Beacon Setup Pro, Crestron Home, Crestron Home Beacon Setup, Crestron Mobile, Crestron Mobile Pro, Crestron PinPoint, Crestron Pyng, Crestron Zūm, Mobile G e Mobile Pro G, possono raccogliere informazioni di registrazione dell’App Mobile, che possono contenere dati personali: (a) indirizzo IP associato al dispositivo mobile; e (b) indirizzo email.

5.3    Crestron Home e Crestron Pyng richiedono che un utente finale crei un account myCrestron, come descritto di seguito.

5.4    Crestron PinPoint™ può inoltre trasmettere la posizione degli utenti dell’app mobile Crestron Pinpoint all’interno di un edificio che utilizza i beacon Crestron Pinpoint, se tali funzionalità sono attivate.

‎6.‎    Raccolta dati da parte dei Prodotti Cloudware Crestron

I prodotti Cloudware Crestron richiedono una connessione continua a Internet per funzionare e quando sono connessi a Internet, caricano e scaricano continuamente informazioni dai dispositivi collegati allo storage basato su cloud di Crestron.  Come indicato di seguito, ""Informazioni di contatto"" indica nome, titolo, indirizzo postale, indirizzo e-mail e numero di telefono.

6.1    Crestron Fusion

Crestron Fusion Cloud può raccogliere le seguenti informazioni che possono contenere dati personali: (a) Informazioni di contatto per l'account; (b) “Informazioni sul dispositivo connesso” per il processore di controllo e tutti i dispositivi collegati al processore Crestron, tra cui l’indirizzo IP/di rete, indirizzo MAC, nome del dispositivo/modello/numero di serie e versione del software/firmware; (c) “Posizione geografica approssimativa” in base a latitudine/longitudine o codice postale; (d) “Informazioni sulla Licenza”, inclusi i dettagli delle licenze e degli abbonamenti cloud/software di Crestron e di terze parti applicabili; (e) “Informazioni sulla pianificazione della riunione”, inclusi data, ora, oggetto, luogo, modalità di connessione alla riunione, invitati e partecipanti alla riunione; (f) Informazioni di contatto per gli invitati/partecipanti alla riunione; (g) “Informazioni sullo stato del sistema”, inclusi lo stato online, i dati di riavvio e gli eventi di diagnostica del software; e (h) “Registro eventi a livello di dispositivo”, inclusi i tasti premuti, i comandi ricevuti, le condizioni ambientali rilevate e i dati trasmessi e ricevuti dai dispositivi Crestron sulle rispettive reti locali associate.

6.2    Crestron Hosted Scheduling Cloudware

Crestron Hosted Cloudware può raccogliere le seguenti informazioni (come sopra definite) che possono contenere dati personali: (a) Informazioni di contatto per l'account; (b) Informazioni sul dispositivo collegato per il touch screen (o il processore di controllo); (c) Posizione geografica approssimativa; (d) Informazioni sulla licenza; (e) Informazioni sulla pianificazione delle riunioni; e (f) Informazioni di contatto per gli invitati/partecipanti alle riunioni.

6.3    XiO Cloud

6.3.1    XiO Cloud raccoglie le seguenti informazioni (come definite sopra) che possono contenere dati personali: (a) Informazioni di contatto per l'account; (b) Informazioni sul dispositivo connesso per il processore di controllo e tutti i dispositivi collegati al processore Crestron; (c) Posizione geografica approssimativa; (d) Informazioni sulla licenza; (e) Informazioni sullo stato del sistema; e (f) Registro eventi a livello di dispositivo, comprese le sequenze di tasti, i comandi ricevuti, le condizioni ambientali rilevate, numero di persone rilevate in un'area locale, e i dati trasmessi e ricevuti dai dispositivi Crestron sulle rispettive reti locali associate.

6.3.2    XiO Cloud raccoglie inoltre le seguenti informazioni aggiuntive che possono contenere dati personali: (a) Immagini di emulazione dello schermo da touchscreen collegati; e (b) Parametri audio della sala, comprese le impostazioni per l’elaborazione del segnale audio, come la cancellazione acustica dell’eco. 

‎7.‎    Raccolta dati da parte di dispositivi Crestron

Alcuni dispositivi Crestron, tra cui alcune categorie di processori e touch screen, trasmettono automaticamente le informazioni quando vengono installati e connessi a Internet e alcuni di tali dispositivi possono essere abilitati per trasmettere informazioni aggiuntive.

‎7.1‎    Processori Crestron Serie 3 e Serie 4

7.1.1    I processori di controllo Crestron Serie 3 e Serie 4 tenteranno automaticamente di stabilire una comunicazione Internet con Crestron come descritto sopra.  Tali processori includono a titolo esemplificativo ma non esaustivo: (a) AV3; (b) CP3 e CP3N; (c) CP4, CP4N, e CP4-R; (d) DIN‐AP3 e DIN‐AP3MEX; (e) FT‐TSC600; (f) MC3 e RMC3; (g) MC4 e MC4-R; (h) PRO3; (i) TPCS‐4SMD; (j) VC-4 (dispositivo virtuale); e (k) ZUM-FLOOR-HUB.

7.1.2    Una volta connessi a Internet, tramite un provider di servizi Internet, tali processori di controllo possono segnalare automaticamente e periodicamente le seguenti informazioni sul dispositivo connesso per quel processore di controllo: (a) indirizzo IP/di rete; (b) indirizzo MAC; (c) nome del dispositivo/modello/numero di serie; e (d) versione del software/firmware.

7.1.3    Ciascuno di questi processori di controllo può essere registrato (o rivendicato) da o per conto di un utente finale.  Una volta registrato (o rivendicato), il processore di controllo Crestron Serie 3 o Serie 4 può caricare periodicamente ulteriori informazioni a Crestron e al rivenditore Crestron associato a tale utente finale.  Le informazioni aggiuntive (come sopra definite) possono includere dati personali: (a) Informazioni sul dispositivo connesso per tutti i dispositivi collegati al processore Crestron; (b) Posizione geografica approssimativa; (c) Informazioni sullo stato del sistema, inclusi lo stato online, i dati di riavvio e gli eventi diagnostici del software; e (d) Registro degli eventi a livello di dispositivo, comprese le pressioni dei tasti, i comandi ricevuti, le condizioni ambientali rilevate, e i dati trasmessi e ricevuti dai dispositivi Crestron sulle rispettive reti locali associate.

7.1.4    Inoltre, dopo la registrazione, il processore di controllo Crestron Serie 3 o Serie 4 può  caricare periodicamente le seguenti informazioni a Crestron e al rivenditore Crestron associato a tale utente finale, che possono contenere dati personali: (e) “Dati di configurazione”, compresi i dispositivi collegati, i nomi dei locali, i nomi dei dispositivi, le impostazioni della scena e le associazioni tra pulsanti e funzioni dei dispositivi, in formato di codice sorgente.

7.1.5    Dopo la registrazione, i dati caricati su Crestron dai processori di controllo CrestronSerie 3 e Serie 4 saranno disponibili anche per il rivenditore Crestron associato all’utente finale.

‎7.2‎    Sistemi Residenziali Monitorati

7.2.1    Alcuni sistemi residenziali Crestron sono controllati dai processori di controllo Crestron Pyng Hub, Crestron Serie 3 o Crestron Serie 4 che eseguono i sistemi operativi Crestron Pyng o Crestron Home (“Sistema residenziale monitorato”).

7.2.2    Una volta connesso a Internet, tramite un fornitore di servizi Internet, un Sistema residenziale monitorato può segnalare automaticamente e periodicamente a Crestron le seguenti informazioni (come sopra definite) che possono includere dati personali: (a) Informazioni sul dispositivo collegato per il processore di controllo e tutti i dispositivi collegati al processore Crestron; (b) Posizione geografica approssimativa; (c) Informazioni sullo stato del sistema; (d) Registro eventi a livello di dispositivo; e (e) Dati di configurazione.

7.2.3    Ogni Sistema residenziale monitorato può essere registrato (o rivendicato) da o per conto di un utente finale.  Una volta registrato (o rivendicato), il rivenditore Crestron associato ad ogni utente finale può accedere alle informazioni, sopra elencate, tramite una dashboard online che fornisce un aggiornamento completo dello stato del Sistema residenziale monitorato in un’unica schermata.  Tale rivenditore Crestron ha anche accesso a una solida suite di strumenti di analisi, tra cui avvisi SMS, avvisi e-mail e widget personalizzabili che forniscono informazioni sulle prestazioni e sull’utilizzo del Sistema residenziale monitorato.

7.3    Crestron Mercury Tabletop Conference System

7.3.1    Un sistema Crestron Mercury Tabletop Conference tenterà automaticamente di stabilire una connessione a Internet con server Crestron e di altre terze parti.

7.3.2    Una volta connesso a Internet, tramite un fornitore di servizi Internet, Crestron Mercury Tabletop Conference System caricherà periodicamente a Crestron le seguenti informazioni (come sopra definite) che possono includere dati personali: (a) Informazioni sui dispositivi connessi per il sistema di conferenza e tutti i dispositivi collegati al sistema di conferenza; (b) Posizione geografica approssimativa; (c) Informazioni sulla licenza; e (d) Informazioni sullo stato del sistema.

7.3.3    Se connesso a Internet come descritto sopra, il Crestron Mercury Tabletop ‎ Conference System caricherà periodicamente le seguenti informazioni aggiuntive che possono includere dati personali a Crestron: (e) “Impostazioni di chiamata in conferenza”, incluso l’indirizzo SIP ID conferenza e il codice di accessoe e (f) “Informazioni di autenticazione di terze parti”, inclusi ID utente tokenizzato, indirizzo e-mail utente tokenizzato e password utente tokenizzata.

7.3.4    Si noti che Crestron NON ha accesso né all’audio di conferenza né all’audio di sala dal sistema di conferenza Crestron Mercury Tabletop.

‎7.4‎    Touch screen e telecomandi portatili Crestron

7.4.1    I touch screen e telecomandi portatili Crestron che tentano automaticamente di stabilire una connessione a Internet con Crestron e altri server di terze parti includono, ma non possono essere limitati a: (a) ‎TSW‐552, (b) TSW‐752, (c) TSW‐1052, (d) TSW‐560, (e) TSW‐760, (f) TSW‐1060, e (g) TSR‐310.

7.4.2    Una volta connessi a Internet, tramite il provider di servizi Internet, i touch screen e i telecomandi portatili Crestrons caricheranno periodicamente le seguenti informazioni (come definite sopra) che possono includere dati personali a Crestron: (a) Informazioni sul dispositivo collegato per il touch screen Crestron o il telecomando palmare; (b) Posizione geografica approssimativa; (c) Informazioni sullo stato del sistema; e (d) Informazioni di autenticazione di terze parti.

7.4.3    Quando connessi a Internet come descritto sopra, i touch screen e i telecomandi palmari Crestron caricheranno periodicamente le seguenti informazioni aggiuntive che possono includere dati personali su Crestron: (e) “Preferenze personali”, quali i canali televisivi preferiti.

7.4.4    Quando vengono attivate le funzioni di riconoscimento vocale su questi dispositivi, i dati vocali grezzi e i file di testo tradotti vengono trasmessi a Google e il loro trattamento è soggetto ai “Termini di servizio delle API di Google” e alla “Politica sulla privacy di Google”, che si trova all’indirizzo: https://developers.google.com/terms/, e https://www.google.com/policies/privacy/.

‎8.‎    myCrestron – Dynamic Domain Name Service

L’accesso remoto a un sistema Crestron dell’utente finale connesso a Internet potrebbe richiedere la creazione di un account myCrestron.  L’account myCrestron fornisce a un sistema Crestron un nome URL descrittivo per consentire l’accesso remoto costante, indipendentemente dalla frequenza con cui un ISP modifica l’indirizzo IP.  Quando l’utente crea un account myCrestron, Crestron raccoglierà e memorizzerà il suo indirizzo email e l’URL associato al suo sistema Crestron.  Da quel momento in poi, l’indirizzo email dell’utente può essere utilizzato per le comunicazioni da Crestron relative al suo sistema Crestron e ai prodotti e servizi Crestron associati dell’utente.  

9.‎    Dati raccolti da Fornitori di servizi terzi

‎9.1‎    Contenuti aggiuntivi di terzi forniti da Crestron

Crestron può mettere a disposizione dei suoi utenti finali alcune funzioni aggiuntive o contenuti di terzi che possono fornire un’esperienza avanzata, tra cui, ma non limitatamente a, meteo Internet, radio Internet.  L’uso di tali funzionalità o contenuti può fornire informazioni dell’utente finale, come la posizione geografica approssimativa o l’indirizzo IP a tali fornitori terzi.

‎9.2‎    Dati raccolti da terze parti che richiedono un account utente finale separato

9.2.1    L'uso di determinati servizi di terze parti, tra cui app, software, server e reti di comunicazione, ad esempio Amazon Alexa, AppSpace, EMS, Gingco, Google Voice, ‎ Kaptivo, Microsoft Teams Video, New Wave, NFS-Rendezvous, Robin Powered, SharingCloud, Skype for Business, Sonos Controller, Space Connect, SpaceIQ, Teem, o Zoom Rooms, su un dispositivo Crestron, richiede che l’utente finale abbia un account attivo con tale terza parte.  Al fine di consentire l’utilizzo di tali applicazioni di terze parti da parte di un dispositivo o servizio Crestron, Crestron raccoglie e memorizza le informazioni sul profilo utente finale e/o sull’account necessarie per l’autenticazione di terze parti e le trasmette alla terza parte.  (Vedere la definizione di cui sopra per le informazioni di autenticazione di terze parti).

9.2.2    Le applicazioni di terze parti possono inoltre raccogliere e utilizzare dati personali sugli utenti finali e il loro utilizzo di queste applicazioni, soggette alle loro politiche sulla privacy, che non sono sotto il controllo di Crestron.  Inoltre, applicazioni e software di terze parti possono essere associati a determinati dispositivi di terze parti che possono raccogliere informazioni aggiuntive, come ad esempio la grafia e il video dell’utente.

‎10.‎    Finalità per cui Crestron tratta i dati personali degli utenti

10.1    Crestron elaborerà i dati personali raccolti tramite i suoi prodotti e servizi al fine di: (a) fornire servizi, (b) migliorare le funzionalità e le prestazioni del sistema e (c) raccogliere informazioni sulla risoluzione dei problemi e sul backup della configurazione.  Crestron tratterà inoltre tali dati personali per valutare l’efficienza del sistema e per offrire miglioramenti e opzioni personalizzate al fine di migliorare l’esperienza dell’utente finale, tra cui la fornitura di alcune funzionalità di sistema, quali previsioni meteorologiche ed elenchi delle stazioni TV locali.

10.2    I dipendenti Crestron, gli appaltatori, i fornitori di servizi e le affiliate, hanno supervisionato l’accesso ai dati personali dell’utente come richiesto per fornire servizi, risolvere i problemi del sistema dell’utente e monitorare i nostri server per problemi tecnici.

10.3    Crestron può condividere i dati personali aggregati e anonimi dell’utente per una serie di finalità, tra cui marketing e miglioramento di prodotti e servizi Crestron.  Tali dati personali aggregati e anonimi non possono essere riconnessi all’utente.

10.4    Fatto salvo quanto descritto nel presente documento, forniremo i dati personali dell’utente raccolti da Crestron a terze parti, diverse dall’integratore autorizzato dell’utente, nella misura autorizzata dalle leggi e normative applicabili in materia di privacy e protezione dei dati; se richiesto dalla legge; o nella convinzione in buonafede che tale azione sia necessaria per rispettare le leggi o rispondere a un ordine di un tribunale, una citazione o un mandato di perquisizione.

‎11.‎    Per quanto tempo Crestron conserverà i dati dell’utente?

11.1    Crestron conserverà le informazioni raccolte da (a) App mobili, (b) Prodotti Cloudware, e (c) Dispositivi Crestron fino a quando Crestron non lo elimina o lo modifica in risposta alla tua richiesta o per tutto il tempo in cui l’utente rimarrà cliente dei prodotti e servizi Crestron associati.  A causa del modo in cui Crestron mantiene i dati del server, dopo l’eliminazione delle informazioni, le copie di backup potrebbero rimanere per un certo periodo prima di essere eliminate.

11.2    Inoltre, Crestron può conservare le tue informazioni per tutto il tempo necessario a risolvere controversie, stabilire difese legali, condurre audit, perseguire scopi commerciali legittimi, far rispettare i nostri accordi e rispettare le leggi applicabili.

‎12.‎    I diritti dell’utente come Interessato

12.1    Si prega di consultare la nostra Informativa generale sulla privacy per conoscere i diritti di cui l’utente è titolare e come può esercitarli.

12.2    Se il nostro trattamento dei dati personali dell’utente è basato sul suo consenso, l’utente ha il diritto di revocarlo in qualsiasi momento.  Tuttavia, la scelta di non acconsentire al trattamento dei dati impedirà il funzionamento di Cloudware e di alcune applicazioni mobili Crestron e potrebbe limitare le funzionalità e il supporto disponibili per altri dispositivi e applicazioni mobili Crestron.

‎13.‎    Contattare Crestron

In caso di domande o dubbi in merito a un prodotto Crestron o alla presente Informativa, o se l’utente intende rinunciare alla raccolta dei dati o cancellare i suoi dati, deve contattare Crestron a uno qualsiasi dei seguenti recapiti.

Via email: support@vendor.example

Via posta:

AMERICHE:
Crestron Electronics, Inc.
1 Example Drive
Exampleton, NJ 00000 USA

EMEA:
Crestron Europe BV
Voorbeeldstraat 1,
1000 Voorbeeld, Belgio
Partita IVA n. BE0000.000.000

ANZ:
Crestron ANZ PTY LIMITED
Level 1, 1 Sample Street,
Sampleville NSW 0000, Australia

ASIA:
Crestron Singapore Pte. Ltd.
1 Example Road
#00-01 & #00-02
Sample Building
Singapore 000000

Via telefono:
Si prega di visitare www.vendor.example per trovare il numero di telefono del supporto Crestron nella propria regione.


--------------------------------------------------------------------------------------------------------------------

русский

--------------------------------------------------------------------------------------------------------------------


Заявление о конфиденциальности данных, собираемых через Интернет

Последнее обновление: 14 мая 2020 г.


1.    Обзор

1.1    Настоящее Заявление о конфиденциальности компании Crestron Electronics Inc. и ее дочерних компаний и аффилированных лиц (совместно — «Crestron») дополняет Общую политику конфиденциальности компании Crestron. Убедитесь, что вы также прочитали эту Общую политику конфиденциальности по адресу http://www.vendor.example/legal/privacy-policy.

1.2    В частности, в настоящем Заявлении о конфиденциальности подробно описаны методы компании Crestron в отношении обработки персональных данных конечных пользователей, передаваемых через Интернет от определенных продуктов и служб компании Crestron.

2.‎    Некоторые продукты компании Crestron передают данные конечного пользователя

Конечные пользователи могут передавать персональные данные компании Crestron или третьим сторонам через Интернет, используя определенные продукты компании Crestron, в том числе: (a) Мобильные приложения Crestron, которые конечные пользователи скачивают на свои мобильные устройства; (b) облачные продукты, такие как Crestron Fusion и XiO Cloud; (c) аппаратные устройства, такие как процессоры Crestron® 3-й серии и сенсорные экраны TSW‐X60. Персональные данные конечных пользователей, которые эти продукты компании Crestron могут собирать и/или передавать, подробно описаны ниже.

3.‎    Законные основания для обработки персональных данных

3.1    Обработка персональных данных осуществляется на законных основаниях, изложенных в Общей политике конфиденциальности компании Crestron.

3.2    Персональные данные, указанные в настоящем Заявлении о конфиденциальности, могут обрабатываться для целей исполнения соглашения или выполнения обязательства компании Crestron либо для осуществления ее законных интересов. Скачивая, приобретая или регистрируя мобильные приложения Crestron, Облачное ПО Crestron или Устройства Crestron, вы даете согласие на передачу ваших персональных данных, как описано в настоящем Заявлении о конфиденциальности, которое компания Crestron может периодически обновлять, а последняя версия доступна по адресу: https://www.vendor.example/legal‐data‐collection‐privacy.

3.3    Скачивая мобильное приложение Crestron, вы также соглашаетесь с Условиями использования мобильных приложений Crestron, которые компания Crestron может периодически обновлять, а последняя версия доступна по адресу: https://www.vendor.example/legal‐data‐collection‐privacy.

4.    Авторизованные специалисты компании Crestron по интеграции могут собирать дополнительные данные

4.1    Управляемые системы компании Crestron могут программироваться сторонними авторизованными специалистами компании Crestron по интеграции, такими как дилеры Crestron, и/или поставщиками услуг компании Crestron. Они используются непосредственно клиентами-конечными пользователями для удовлетворения их индивидуальных потребностей. Эти авторизованные специалисты по интеграции могут программировать системы клиентов-конечных пользователей на сбор или передачу данных способом, который может быть не указан в данном Заявлении о конфиденциальности, на основании договоренностей, заключенных непосредственно между конечным пользователем и его авторизованным специалистом по интеграции и/или поставщиком услуг. Компания Crestron не ограничивает возможности авторизованных специалистов по интеграции и/или поставщиков услуг программировать контролируемые компанией Crestron системы для передачи дополнительной информации через Интернет или для сбора дополнительных данных.

4.2    Обратите внимание, что кроме сбора дополнительной информации посредством пользовательского программирования, компания Crestron и ее уполномоченные интеграторы также могут собирать информацию из контролируемых жилых систем, как описано ниже.

5.    Сбор данных Мобильными приложениями Crestron

5.1    Мобильные приложения Crestron могут быть предварительно загружены на устройства, распространяемые компанией Crestron или от ее имени, или могут быть загружены из сторонних каналов распространения приложений, таких как Apple iTunes App Store, Google Play Store, и Microsoft Windows Phone Store. Информация, собираемая Мобильными приложениями Crestron, которая также может включать персональные данные, подробно описана далее.

5.2    Crestron App, Crestron Beacon Setup Pro, Crestron Home, Crestron Home Beacon Setup, Crestron Mobile, Crestron Mobile Pro, Crestron PinPoint, Crestron Pyng, Crestron Zūm, Mobile G и Mobile Pro G могут собирать информацию о регистрации мобильного приложения, которая может содержать персональные данные: (а) IP-адрес, связанный с мобильным устройством; и (b) адрес электронной почты.

5.3    Приложения Crestron Home и Crestron Pyng требуют, чтобы конечный пользователь создал учетную запись myCrestron, как описано далее.

5.4    Crestron PinPoint также может передавать данные о местоположении пользователей мобильного приложения Crestron Pinpoint в здании с помощью маяков Crestron Pinpoint, когда эти функции активированы.

‎6.‎    Данные, собираемые облачными продуктами компании Crestron

Для работы облачных продуктов компании Crestron требуется постоянное подключение к Интернету, при этом происходит непрерывная загрузка и скачивание информации с подключенных устройств в облачное хранилище компании Crestron.  Как используется ниже, «Контактная информация» означает имя, должность, почтовый адрес, адрес электронной почты и номер телефона.

6.1    Crestron Fusion

Crestron Fusion Cloud может собирать следующую информацию, которая может содержать личные данные: (a) Контактная информация аккаунта; (b) «информация о подключенном устройстве» для процессора управления и всех устройств, подключенных к процессору Crestron, включая IP/сетевой адрес, MAC-адрес, имя/модель устройства, серийный номер и версия программного обеспечения/прошивки; (c) «приблизительное географическое положение» на основе широты/долготы или почтового индекса; (d) «лицензионная информация», включая действующие лицензии компании Crestron и сторонних производителей на облачное программное обеспечение/программное обеспечение, а также сведения о подписке; (e) «информация о расписании собраний», включая дату, время, тему, место проведения, Как подключиться встрече, приглашенных/присутствующих на собрании; (f) Контактная информация для приглашенных/присутствующих на собрании; (g) «информация о состоянии системы», включая состояние в сети, данные о перезагрузке и событиях диагностики программного обеспечения; и (h) «журнал событий на уровне устройства», включая нажатия клавиш, полученные команды, обнаруженные условия среды, и данные, передаваемые и принимаемые устройствами Crestron в связанных с ними локальных сетях.


6.2    Облачные продукты Crestron для планирования

Облачные продукты Crestron для планирования могут собирать следующую информацию (как определено выше), которая может содержать личные данные: (a) Контактная информация аккаунта; (b) информация о подключенном устройстве для сенсорного экрана (или управляющего процессора); (c) приблизительное географическое положение; (d) лицензионная информация; (e) информация о расписании встреч; и (f) Контактная информация для приглашенных/присутствующих на собрании.

6.3    XiO Cloud

6.3.1    XiO Cloud может собирать следующую информацию (как определено выше), которая может содержать личные данные: (a) Контактная информация аккаунта; (b) информация о подключенном устройстве для процессора управления и всех устройств, подключенных к процессору Crestron; (c) приблизительное географическое положение; (d) лицензионная информация; (e) информация о состоянии системы; и (f) журнал событий на уровне устройства, включая нажатия клавиш, полученные команды, обнаруженные условия среды, количество людей, обнаруженных в местном районе, и данные, передаваемые,  и принимаемые устройствами Crestron в связанных с ними локальных сетях.

6.3.2    Кроме того, XiO Cloud может собирать следующую дополнительную информацию, которая может содержать личные данные: (a) снимок экрана изображения с подключенных сенсорных экранов; и (b) аудио-параметры помещения, включая настройки для обработки аудиосигнала, такие как акустическое эхоподавление. 

‎7.‎    Данные, собираемые устройствами компании Crestron

Некоторые устройства компании Crestron, включая некоторые категории процессоров и сенсорных экранов, автоматически передают определенную информацию после установки и подключения к Интернету.  Некоторые из таких устройств могут быть настроены на передачу дополнительной информации.

7.1    Процессоры Crestron 3-й и 4-й серии

7.1.1    Управляющие процессоры Crestron 3-й и 4-й серии автоматически устанавливают интернет-связь с Crestron, как описано выше. К таким процессорам, кроме прочих, относятся следующие: (a) AV3; (b) CP3 и CP3N; (c) CP4, CP4N, и CP4-R; (d) DIN-AP3 и DIN-AP3MEX; (e) FT-TSC600; (f) MC3 и RMC3; (g) MC4 и MC4-R; (h) PRO3; (i) TPCS-4SMD; (j) VC-4 (виртуальное устройство); и (k) ZUM-FLOOR-HUB.

7.1.2    После подключения к Интернету через поставщика услуг Интернета эти процессоры управления могут автоматически и периодически сообщать следующую информацию о соответствующем подключенном устройстве: (a) IP/сетевой адрес; (b) MAC-адрес; (c) название устройства/модель/серийный номер; и (d) версия программного обеспечения/прошивки.

7.1.3    Каждый из этих управляющих процессоров может быть зарегистрирован (или заявлен) конечным пользователем или от его имени. После регистрации (или заявления) управляющий процессор Crestron 3-й или 4-й серии может периодически передавать дополнительную информацию компании Crestron и ее дилеру, связанному с этим конечным пользователем. Эта дополнительная информация (как определено выше) может включать в себя следующие личные данные: (a) информация о подключенном устройстве для всех устройств, подключенных к процессору Crestron; (b) приблизительное географическое положение; (c) информация о состоянии системы, включая состояние в сети, данные о перезагрузке и событиях диагностики программного обеспечения; и (d) журнал событий на уровне устройства, включая нажатия клавиш, полученные команды, обнаруженные условия среды, и данные, передаваемые и принимаемые устройствами Crestron в связанных с ними локальных сетях.

7.1.4    Кроме того, после регистрации процессор управления Crestron 3-й или 4-й серии может периодически передавать компании Crestron и ее дилеру, связанному с этим конечным пользователем, следующую информацию, которая может содержать личные данные: (e) «данные конфигурации», включая подключенные устройства, имена комнат, имена устройств, настройки обстановки и связи между кнопками и функциями устройства в формате исходного кода.

7.1.5    После регистрации данные, передаваемые в компанию Crestron с управляющих процессоров Crestron 3-й и 4-й серий, также будут доступны дилеру компании Crestron, связанному с конечным пользователем.

7.2    Контролируемые жилые системы

7.2.1    Некоторые жилые системы компании Crestron управляются процессорами Crestron Pyng Hub, Crestron 3-й или 4-й серий, которые работают под управлением операционных систем Crestron Pyng или Crestron Home («Контролируемые жилые системы»).

7.2.2    После подключения к Интернету через интернет-провайдера контролируемая жилая система может автоматически и периодически передавать компании Crestron следующую информацию (как определено выше), которая может включать личные данные: (a) информация о подключенном устройстве для управляющего процессора и всех устройств, подключенных к процессору Crestron; (b) приблизительное географическое положение; (c) информация о состоянии системы; (d) журнал событий на уровне устройства; и (e) данные конфигурации.

7.2.3    Каждая контролируемая жилая система может быть зарегистрирована (или заявлена) конечным пользователем или от его имени. После регистрации (или утверждения) дилер Crestron, связанный с каждым конечным пользователем, может получить доступ к информации, перечисленной выше, через онлайн-панель, которая позволяет сразу получать полную информацию о статусе отслеживаемой жилой системы. Этот дилер Crestron также имеет доступ к надежному набору аналитических инструментов, включая текстовые оповещения SMS, оповещения по электронной почте и настраиваемые виджеты, которые дают представление о работе и использовании контролируемой жилой системы.

7.3    Настольная конференц-система Crestron Mercury

7.3.1    Настольная конференц-система Crestron Mercury автоматически устанавливает через Интернет подключение с серверами компании Crestron и другими сторонними серверами.

7.3.2    После подключения к Интернету через интернет-провайдера настольная конференц-система Crestron Mercury будет периодически передавать компании Crestron следующую информацию (как определено выше), которая может включать личные данные: (a) информация о подключенном устройстве для конференц-системы и всех остальных устройств, подключенных к конференц-системе; (b) приблизительное географическое положение; (c) лицензионная информация; и (d) информация о состоянии системы.

7.3.3    При подключении к Интернету, как описано выше, настольная конференц-система Crestron Mercury будет периодически передавать компании Crestron следующую дополнительную информацию, которая может включать личные данные: (e) «настройки конференц-связи», включая SIP-адрес, идентификатор конференции и код доступа; и (f) «информация об аутентификации третьей стороны», включая размеченный идентификатор пользователя, размеченный адрес электронной почты пользователя и размеченный пароль пользователя.

7.3.4    Обратите внимание, что компания Crestron НЕ имеет доступа ни к аудио конференц-связи, ни к аудиосигналам в помещении из настольной конференц-системы Crestron Mercury.

‎7.4‎    Сенсорные экраны и портативные пульты ДУ компании Crestron

7.4.1    Сенсорные экраны и портативные пульты дистанционного управления Crestron, которые автоматически устанавливают связь через Интернет с компанией Crestron и другими сторонними серверами, включают, кроме всего прочего, следующие модели: (a) TSW-552, (b) TSW-752, (c) TSW-1052, (d) TSW-560, (e) TSW-760, (f) TSW-1060 и (g) TSR-310.

7.4.2    После подключения к Интернету через вашего интернет-провайдера сенсорные экраны Crestron и портативные пульты дистанционного управления будут периодически передавать компании Crestron следующую информацию (как определено выше), которая может включать личные данные: (a) информация о подключенном устройстве для сенсорного экрана Crestron или ручного пульта; (b) приблизительное географическое положение; (c) информация о состоянии системы; и (d) информация об аутентификации третьей стороны.

7.4.3    При подключении к Интернету, как описано выше, сенсорные экраны Crestron и портативные пульты дистанционного управления будут периодически передавать в компанию Crestron следующую дополнительную информацию, которая может включать личные данные: (e) «персональные настройки», такие как любимые телеканалы.

7.4.4    При активации функций распознавания речи на этих устройствах необработанные голосовые данные и переведенные текстовые файлы передаются в Google, а их обработка регулируется «Условиями использования API Google» и «Глобальной политикой конфиденциальности Google», которые доступны по адресу: https://developers.google.com/terms/ и https://www.google.com/policies/privacy/.

8.‎    myCrestron – служба динамических доменных имен

Для удаленного доступа к конечной пользовательской системе Crestron, подключенной к Интернету, может потребоваться создание учетной записи myCrestron. Эта учетная запись myCrestron привязывает к системе Crestron дружественный URL-адресом для обеспечения постоянного удаленного доступа независимо от того, как часто провайдер меняет ваш IP-адрес. Когда вы создаете учетную запись myCrestron, компания Crestron собирает и хранит ваш адрес электронной почты и URL-адрес, связанный с вашей системой Crestron. С этого момента компания Crestron может отправлять на ваш адрес электронной почты сообщения относительно системы Crestron, а также ваших продуктов и услуг компании Crestron. 

9.‎    Данные, собираемые сторонними поставщиками услуг

‎9.1‎    Дополнительный сторонний контент, предоставляемый компанией Crestron

Компания Crestron может предоставлять своим конечным пользователям определенные сторонние дополнительные функции или контент, которые могут обеспечивать расширенные возможности, включая, помимо прочего, онлайн-погоду и онлайн-радио. Во время использования этих функций или контента конечные пользователи могут предоставлять информацию, такую как примерное географическое местоположение или IP-адрес.

9.2‎    Данные, собираемые третьими сторонами, для которых требуется отдельная учетная запись конечного пользователя

9.2.1    Для использования определенных сторонних сервисов, включая приложения, программное обеспечение, серверы и сети связи, например, Amazon Alexa, AppSpace, EMS, Gingco, Google Voice, Kaptivo, Microsoft Teams Video, New Wave, NFS-Rendezvous, Robin Powered, SharingCloud, Skype for Business, Sonos Controller, Space Connect, SpaceIQ, Teem или Zoom на устройстве компании Crestron необходимо, чтобы конечный пользователь имел активную учетную запись в системе соответствующей третьей стороны. Чтобы устройство или служба компании Crestron могли использовать такие сторонние приложения, компания Crestron собирает и хранит информацию профиля и/или учетной записи конечного пользователя, которая требуется для сторонней аутентификации, и передает эту информацию третьей стороне. (См. вышеуказанное определение информации аутентификации третьей стороны).

Для использования определенных сторонних сервисов, включая приложения, программное обеспечение, серверы и сети связи,

например,

9.2.2    Сторонние приложения также могут собирать и использовать персональные данные о конечных пользователях и информацию об использовании этих приложений в соответствии с их собственными политиками конфиденциальности, которые компания Crestron не контролирует. Кроме того, сторонние приложения и программное обеспечение могут быть связаны с некоторыми сторонними устройствами, которые могут собирать дополнительную информацию, такую как, например, почерк и видео пользователя.

‎10.‎    Цели, для которых компания Crestron обрабатывает ваши персональные данные

10.1    Компания Crestron обрабатывает личные данные, собираемые с помощью ее продуктов и услуг, чтобы: (a) предоставлять услуги, (b) улучшать функциональность и производительность систем; (c) собирать информацию для устранения неполадок и резервного копирования конфигурации. Компания Crestron также будет обрабатывать эти персональные данные для оценки эффективности систем и предлагать улучшения и индивидуальные опции для улучшения впечатлений конечных пользователей, включая предоставление определенных функциональных возможностей, таких как отчеты о погоде и списки местных телевизионных станций.

10.2    Сотрудники, подрядчики, поставщики услуг и аффилированные лица компании Crestron контролируют доступ к вашим персональным данным, если это требуется для предоставления услуг, устранения неполадок в вашей системе и контроля наших серверов на предмет технических проблем.

10.3    Компания Crestron может предоставлять сводные и анонимные персональные данные для различных целей, в том числе для маркетинга, и улучшения продуктов и услуг компании Crestron. Эти сводные и анонимные персональные данные не позволяют определить вашу личность.

10.4    За исключением случаев, описанных в настоящем документе, мы предоставляем ваши персональные данные, собранные компанией Crestron, третьим сторонам, помимо вашего авторизованного специалиста по интеграции: если это разрешено применимыми законами и положениями о защите и конфиденциальности данных; если это требуется по закону; если мы добросовестно считаем, что такие действия необходимы для соблюдения законов или ответа на постановление суда, судебную повестку или ордер на обыск.

‎11.‎    Как долго компания Crestron хранит вашу информацию?

11.1    Компания Crestron хранит информацию, собранную (a) мобильными приложениями, (b) облачными продуктами и (c) устройствами Crestron пока Crestron не удалит или не отредактирует его в ответ на ваш запрос или до тех пор, пока вы являетесь потребителем соответствующих продуктов и услуг компании Crestron. В связи со способом хранения данных компанией Crestron на своем сервере, после удаления вашей информации в течение некоторого времени могут оставаться резервные копии, прежде чем они будут удалены.

11.2    Кроме того, Crestron может хранить вашу информацию в течение всего времени, необходимого для разрешения споров, установления правовой защиты, проведения аудитов, преследования законных деловых целей, обеспечения соблюдения наших соглашений и соблюдения применимых законов.

12.‎    Ваши права как субъекта данных

12.1    Ознакомьтесь с нашей Общей политикой конфиденциальности, чтобы узнать о ваших правах и способах их реализации.

12.2    Если обработка ваших персональных данных основана на вашем согласии, вы имеете право отозвать свое согласие в любое время. При этом обратите внимание, что отказ от сбора данных будет препятствовать функционированию облачного ПО и определенных мобильных приложений Crestron и может ограничить доступные функции и поддержку других устройств и мобильных приложений Crestron.

‎13.‎    Связаться с компанией Crestron

Если у вас есть какие-либо вопросы или сомнения относительно продукта компании Crestron или настоящего Заявления о конфиденциальности, или вы хотите отказаться от сбора данных или удалить свои данные, пожалуйста, свяжитесь с компанией Crestron следующим образом.

По электронной почте: support@vendor.example

По почте:

Северная и Южная Америка:
Crestron Electronics, Inc.
1 Example Drive
Exampleton, NJ 00000 USA (США)

Европа, Ближний Восток и Африка:
Crestron Europe BV
Voorbeeldstraat 1,
1000 Voorbeeld, Belgium (Бельгия)
НДС № BE0000.000.000


Австралия и Новая Зеландия:
Crestron ANZ PTY LIMITED
Level 1, 1 Sample Street,
Sampleville NSW 0000, Australia (Австралия)

Азиатско:
Crestron Singapore Pte. Ltd.
1 Example Road
# 00-01 & # 00-02
Sample building
Singapore 000000 (Сингапур)

По телефону:
Чтобы найти номер телефона службы поддержки компании Crestron в вашем регионе, посетите веб-сайт www.vendor.example.



";
    }
}
