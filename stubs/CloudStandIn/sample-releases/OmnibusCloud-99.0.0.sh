#!/bin/sh
# Sample release file of the stand-in's update feed: an installer script that only leaves a mark.
echo "sample installer ran $(date)" >> "${TMPDIR:-/tmp}/ObneFen.Cloud.SampleInstaller.log"
