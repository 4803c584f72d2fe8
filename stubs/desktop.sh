#!/usr/bin/env bash
# Stand-in for the desktop around the viewer (as root): a PDF viewer as the handler that
# xdg-open gives PDF files to (Help > User Manual), and CUPS with its PDF printer as the default
# printer (File > Print), whose output lands in the user's ~/PDF folder. The printer is a
# device that is not here. Mono runs a document it is asked to open as a program, so PDF files
# (the manual ships executable) are registered with the kernel to run through xdg-open.
set -e
need=()
for p in cups printer-driver-cups-pdf xdg-utils mupdf; do
  dpkg -s $p >/dev/null 2>&1 || need+=($p)
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${need[@]}"
fi
pgrep -x cupsd >/dev/null || /usr/sbin/cupsd
for i in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
xdg-mime default mupdf.desktop application/pdf
[ -e /proc/sys/fs/binfmt_misc/register ] || mount -t binfmt_misc binfmt_misc /proc/sys/fs/binfmt_misc
[ -e /proc/sys/fs/binfmt_misc/pdf ] || echo ':pdf:M::%PDF-::/usr/bin/xdg-open:' > /proc/sys/fs/binfmt_misc/register
